/*
 * Runs one onboarding wizard step that turns the selected device into a new local-mode system.
 * Going forward first validates the name and additional-info fields. It then makes the wizard's
 * selected device the app's current connection, sets the device clock to UTC and initializes the
 * state synchronizer with the entered text. Next it registers the device, plus any secondary
 * device, as one combination device, loads the new system from cache, stores its id and moves to
 * the connectivity step. The current connection must be set before device creation, because both
 * the date/time call and CreateDevicesAsync read its JSON-RPC client.
 */
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Views.Onboarding.LocalModeInitializeDevice
{
    /// <summary>
    /// Wizard step that collects user details and sets up local mode on the selected device. Any
    /// failure during forward navigation is reported through a separate result page rather than
    /// rethrown.
    /// </summary>
    public class LocalModeInitializeDevicePageViewModel : WizardStepPageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IAppStateService appStateService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IFunctionServiceClient> functionClientProvider;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        private readonly DeviceOnboardingService deviceOnboardingService;

        /// <summary>
        /// These read the provider's ServiceClient on every access instead of caching it, so each
        /// call uses whatever client the provider holds at that moment.
        /// </summary>
        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;
        private IFunctionServiceClient FunctionClient => this.functionClientProvider.ServiceClient;
        private IStateSynchronizer StateSynchronizer => this.stateSynchronizerProvider.ServiceClient;

        public TextViewModel FullName { get; }
        public TextViewModel AdditionalInfo { get; }

        public LocalModeInitializeDevicePageViewModel(IBaseServices baseServices,
                                                      IOnboardingWizard onboardingWizard,
                                                      IAppStateService appStateService,
                                                      IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
                                                      IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
                                                      IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider,
                                                      DeviceOnboardingService deviceOnboardingService)
            : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.functionClientProvider = functionClientProvider ?? throw new ArgumentNullException(nameof(functionClientProvider));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.deviceOnboardingService = deviceOnboardingService ?? throw new ArgumentNullException(nameof(deviceOnboardingService));

            this.FullName = TextViewModel.For<User>(x => x.Name, null, null, true);
            this.AdditionalInfo = TextViewModel.For<User>(x => x.AdditionalInfo, null, null, true);
        }

        /// <summary>
        /// The payload is ignored; going back leaves onboarding entirely and navigates to whatever
        /// target the wizard returns.
        /// </summary>
        internal override async Task GoBackwardsAsync(object payload)
        {
            var navigationResult = await onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
            await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }

        internal override async Task GoForwardAsync(object payload)
        {
            // Because of short-circuit evaluation, AdditionalInfo is validated only when FullName
            // passes. The early return happens before IsBusy is set, so the busy flag never
            // changes here.
            if (!this.FullName.Validate() || !this.AdditionalInfo.Validate())
            {
                return;
            }

            try
            {
                this.IsBusy = true;

                // Must come before the date/time call and CreateDevicesAsync, which both reach the
                // device through CurrentDeviceConnection.
                this.appStateService.CurrentDeviceConnection = this.onboardingWizard.StateService.SelectedDevice;

                var result = await appStateService.CurrentDeviceConnection.JsonRpcClient.SetDateTimeAsync(DateTime.UtcNow).ConfigureAwait(true);

                // A false result is turned into an exception so it takes the same catch path to
                // the result page as every other failure.
                if (!result)
                {
                    throw new InvalidOperationException("Failed to set date/time.");
                }

                // The synchronizer is initialized before CreateDevicesAsync, which reads its
                // AccessToken. The cache is loaded only after the devices are created, so the
                // loaded system's id becomes the current system id.
                await this.StateSynchronizer.InitializeAsync(this.FullName.Text, this.AdditionalInfo.Text, CancellationToken.None).ConfigureAwait(true);
                await this.CreateDevicesAsync().ConfigureAwait(true);
                var newLocalModeSystem = await this.StateSynchronizer.LoadFromCacheAsync(CancellationToken.None).ConfigureAwait(true);
                this.appStateService.CurrentSystemId = newLocalModeSystem.Id;

                await NavigateNextPageAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // The caught exception is handed to the result page under the key "Exception".
                // IsBusy is still cleared by the finally block.
                var parameters = new NavigationParameters { { "Exception", ex } };
                await NavigationService.NavigateAsync(nameof(LocalModeInitializeDeviceResultPage), parameters).ConfigureAwait(true);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Builds a combination-device request from the selected connection and sends it through
        /// the device client. It holds one entry for the primary device and a second entry only
        /// when a secondary device exists. IpCore and IpCoreFactory onboarding types also get a
        /// DLine contact function.
        /// </summary>
        private async Task CreateDevicesAsync()
        {
            var devicesToCreate = new List<CreateDeviceDTO>();

            var client = this.appStateService.CurrentDeviceConnection.JsonRpcClient;
            var deviceConnection = this.onboardingWizard.StateService.SelectedDevice;

            // Both calls act on the connection before its serial number, secondary device and
            // production info are read below.
            this.deviceOnboardingService.SwapDevices(deviceConnection);
            await this.deviceOnboardingService.GetDeviceIdsAsync(deviceConnection, StateSynchronizer.AccessToken?.Value).ConfigureAwait(true);

            // The display name comes from the localized resources, keyed by the device type's enum
            // name in the current UI culture; ResourceManager.GetString yields null when no such
            // key exists.
            var deviceName = Translations.ResourceManager.GetString(deviceConnection.OnboardingType.ToDeviceType().ToString(), CultureInfo.CurrentUICulture);
            // The primary device's relay count is asked from the device itself, passing the
            // synchronizer's token value or null when there is no token.
            var numRelais = await client.GetNumRelaisAsync(StateSynchronizer.AccessToken?.Value).ConfigureAwait(true);

            var firstDevice = new CreateDeviceDTO
            {
                Name = deviceName,
                SerialNumber = deviceConnection.SerialNumber,
                DeviceType = deviceConnection.OnboardingType.ToDeviceType(),
                NumOfRelays = numRelais,
                FirmwareAppApiVersion = deviceConnection.ApiVersion,
                DeviceVariant = deviceConnection.ProductionDeviceTypeInfo.PrimaryDevice.DevVar,
            };
            devicesToCreate.Add(firstDevice);

            // The secondary device uses its DeviceId as serial number and is registered with zero
            // relays, but it shares the primary's firmware API version.
            if (deviceConnection.SecondaryDevice != null)
            {
                var secondDeviceName = Translations.ResourceManager.GetString(deviceConnection.SecondaryDevice.DeviceType.ToString(), CultureInfo.CurrentUICulture);

                var secondDevice = new CreateDeviceDTO
                {
                    Name = secondDeviceName,
                    SerialNumber = deviceConnection.SecondaryDevice.DeviceId,
                    DeviceType = deviceConnection.SecondaryDevice.DeviceType,
                    NumOfRelays = 0,
                    FirmwareAppApiVersion = deviceConnection.ApiVersion,
                    DeviceVariant = deviceConnection.ProductionDeviceTypeInfo.SecondaryDevice.DevVar,
                };
                devicesToCreate.Add(secondDevice);
            }

            // The primary device is identified by the first entry's serial number, and the list
            // passed along holds one or two entries.
            var combinationDevice = new CreateCombinationDeviceDTO
            {
                PrimaryDeviceId = firstDevice.SerialNumber,
                CreateDeviceDTOs = devicesToCreate,
                OnboardingDeviceType = deviceConnection.OnboardingType,
                DefaultFunctionName = Translations.RelayDefaultName,
            };

            await DeviceClient.CreateCombinationDeviceAsync(combinationDevice).ConfigureAwait(true);

            // Only these two onboarding types get the extra DLine function, created on the primary
            // device's serial number.
            if (deviceConnection.OnboardingType == callerio.biOnyx.Shared.Device.OnboardingDeviceType.IpCore || deviceConnection.OnboardingType == callerio.biOnyx.Shared.Device.OnboardingDeviceType.IpCoreFactory)
            {
                await this.CreateDLineControllerConfigurationAsync(deviceConnection.SerialNumber).ConfigureAwait(true);
            }
        }

        private async Task NavigateNextPageAsync()
        {
            // Falls back to false when no device is selected or it has no production type info.
            var containsIdentificationDevice = onboardingWizard.StateService.SelectedDevice?.ProductionDeviceTypeInfo?.PrimaryDevice.IsIdentificationDevice() ?? false;
            var isCombiDevice = onboardingWizard.StateService.SelectedDevice?.IsCombi ?? false;

            // Both network flags are passed as successful, and combi and identification devices
            // are reported together through a single flag.
            var navigationResult = this.onboardingWizard.Connectivity.ConnectWithNetwork(networkConnectionSuccess: true, networkTestSuccess: true, isWifiSettingsRequest: false, isCombiOrIdentificationDevice: containsIdentificationDevice || isCombiDevice);

            var parameters = new NavigationParameters();
            // Non-combi devices get UseSuggestedDeviceNames set to false, while combi devices
            // navigate with empty parameters.
            if (!isCombiDevice)
            {
                parameters.Add("UseSuggestedDeviceNames", false);
            }

            await this.NavigationService.NavigateAsync(navigationResult.NavigationUrl, parameters).ConfigureAwait(true);
        }

        private async Task CreateDLineControllerConfigurationAsync(string deviceId)
        {
            // The helper receives the default relay name and the function client and returns the
            // name to use for a DLine contact function.
            var functionName = await FunctionHelper.CreateValidFunctionNameAsync(Translations.RelayDefaultName, this.FunctionClient, functionType: FunctionTypeEnum.DLineContact).ConfigureAwait(true);

            // The single function is bound to relay 0 with Impulse3 operation and a duration value
            // of 3000.
            var functionDto = new FunctionCreationDTO
            {
                Name = functionName,
                DeviceId = deviceId,
                RelayId = 0,
                FunctionType = FunctionTypeEnum.DLineContact,
                RelayOperation = Shared.Models.DTO.Relay.RelayOperationEnum.Impulse3,
                RelayDuration = 3000
            };

            var functions = new[]
            {
                functionDto
            };

            // ConfigureAwait(false) lets the continuation run off the captured context; nothing in
            // this method follows the await.
            await this.FunctionClient.CreateFunctionsAsync(functions).ConfigureAwait(false);
        }
    }
}
