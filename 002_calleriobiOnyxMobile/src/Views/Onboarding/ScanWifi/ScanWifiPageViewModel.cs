/*
 * Runs the Wi-Fi scan step of device onboarding. On forward navigation it collects the networks a
 * device can see, passes them to the onboarding wizard, and follows the page the wizard returns.
 * Without a DeviceId parameter it runs as first-time onboarding: the scan goes through the
 * onboarding command service, and a stored known network may be matched and its password applied.
 * With a DeviceId it runs as a Wi-Fi settings request: networks come from the selected device's
 * JsonRpcClientSecure when ChangeWifiViaBleMode is set, or otherwise from the device service
 * client. The deviceId and isWifiSettingsRequest fields are set on navigation and later decide
 * both the forward parameters and the back path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DataAccess.Wifi;
using callerio.biOnyx.Mobile.Core.DeviceCommunication;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Exceptions;
using callerio.biOnyx.Shared.Models.IoT;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ScanWifi
{
    public class ScanWifiPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IDeviceOnboardingCommandService deviceCommands;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IUserInteractionService userInteraction;
        private readonly IWifiRepository wifiRepo;
        private readonly ILogger<ScanWifiPageViewModel> logger;
        /// <summary>
        /// Stays null in onboarding mode. A non-null value selects the settings-mode branches in
        /// NavigateNextPageAsync and NavigateBackAsync and is passed on as the DeviceId parameter.
        /// </summary>
        private string deviceId;
        /// <summary>
        /// Set to true only when a DeviceId arrives and never reset to false, so a later navigation
        /// to this instance without DeviceId still counts as a settings request.
        /// </summary>
        private bool isWifiSettingsRequest;

        public ScanWifiPageViewModel(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IWifiRepository wifiRepo,
            IDeviceOnboardingCommandService deviceCommands,
            IOnboardingWizard onboardingWizard,
            IBaseServices baseServices,
            IUserInteractionService userInteraction,
            ILogger<ScanWifiPageViewModel> logger) : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.deviceCommands = deviceCommands ?? throw new ArgumentNullException(nameof(deviceCommands));
            this.userInteraction = userInteraction ?? throw new ArgumentNullException(nameof(userInteraction));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.wifiRepo = wifiRepo ?? throw new ArgumentNullException(nameof(wifiRepo));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            
            // The back button runs the same NavigateBackAsync used by the error path, so
            // disconnect and wizard rewinding stay consistent.
            BackCommand = this.CreateCommand(NavigateBackAsync);
        }

        /// <summary>
        /// Read from the provider on each access instead of being cached in the constructor.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;
        public ICommand BackCommand { get; }

        /// <summary>
        /// When the user returns here with back navigation, the page immediately goes back one more
        /// step, so the scan is not run again and the user lands on the page before this one.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.IsNavigationModeBack())
            {
                await NavigationService.GoBackAsync();
            }
            else
            {
                await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Catches what escapes CheckAvailableNetworksAndNavigateNextPageAsync, including
        /// exceptions thrown inside that method's own error handling (its dialog or navigation
        /// calls).
        /// </summary>
        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            try
            {
                if (parameters.TryGetValue<string>("DeviceId", out var param))
                {
                    deviceId = param;
                    isWifiSettingsRequest = true;
                }

                await CheckAvailableNetworksAndNavigateNextPageAsync(isWifiSettingsRequest).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                await userInteraction.DisplayErrorAsync(
                    Translations.WifiScanErrorTitle,
                    Translations.WifiScanErrorMessage,
                    e).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The parameter shadows the field of the same name. It receives the field's current value.
        /// </summary>
        private async Task CheckAvailableNetworksAndNavigateNextPageAsync(bool isWifiSettingsRequest)
        {
            WifiInfo knownWifi = null;

            try
            {
                IEnumerable<WifiInfo> availableNetworks;

                if (!isWifiSettingsRequest)
                {
                    availableNetworks = await GetAvailableNetworksAsync(onboardingWizard.StateService.SelectedDevice).ConfigureAwait(true);
                }
                else
                {
                    if (onboardingWizard.StateService.ChangeWifiViaBleMode)
                    {
                        // The secure client is created on demand. After ConnectForWifiLostAsync
                        // the code reads JsonRpcClientSecure again and expects it to be set.
                        if (onboardingWizard.StateService.SelectedDevice.JsonRpcClientSecure == null)
                        {
                            await onboardingWizard.StateService.SelectedDevice.ConnectForWifiLostAsync().ConfigureAwait(true);
                        }

                        var availableWifiNetworksResult = await onboardingWizard.StateService.SelectedDevice.JsonRpcClientSecure.GetAvailableWifisAsync()
                            .ConfigureAwait(true);
                        // The RPC result carries security as a string and signal as an RSSI value,
                        // so both are converted. State is fixed to Unkown because the scan carries
                        // no connection state. Select is deferred, so the mapping runs again each
                        // time the sequence is enumerated, starting with Any() below.
                        availableNetworks = availableWifiNetworksResult.Networks.Select(w => new WifiInfo
                        {
                            Ssid = w.Ssid,
                            Security = NetworkSecurityHelper.GetSecurityFromString(w.Security),
                            ConnectionStrength = ConnectionStrengthHelper.GetConnectionStrengthFromRssiValue(w.Rssi),
                            State = Shared.Models.DTO.Device.WifiState.Unkown
                        });
                    }
                    else
                    {
                        // The service already returns typed security and strength values, so only
                        // State needs to be filled in.
                        var devices = await DeviceClient.GetAvailableWifisAsync(deviceId).ConfigureAwait(true);
                        availableNetworks = devices.Select(w => new WifiInfo
                        {
                            Ssid = w.Ssid,
                            Security = w.Security,
                            ConnectionStrength = w.ConnectionStrength,
                            State = Shared.Models.DTO.Device.WifiState.Unkown
                        });
                    }
                }

                // The lookup of a known network runs only in onboarding mode and only when the
                // list is non-empty. Settings requests always pass a null knownWifi forward.
                if (availableNetworks.Any() && !isWifiSettingsRequest)
                {
                    knownWifi = await GetKnownNetworkAsync(availableNetworks).ConfigureAwait(true);
                }

                await NavigateNextPageAsync(availableNetworks, knownWifi).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // In this mode the connection is closed before the error is shown, so a failed
                // scan does not leave the device connected.
                if (onboardingWizard.StateService.ChangeWifiViaBleMode)
                {
                    await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                }

                await userInteraction.DisplayErrorAsync(
                    Translations.WifiScanErrorTitle,
                    Translations.WifiScanErrorMessage,
                    ex).ConfigureAwait(true);

                // A NotFoundException leads to a dedicated no-network page. Any other failure
                // rewinds through NavigateBackAsync.
                if (ex is NotFoundException)
                {
                    await NavigationService.NavigateAsync("NoNetworkFoundPage").ConfigureAwait(true);
                }
                else
                {
                    await NavigateBackAsync().ConfigureAwait(true);
                }
            }
        }

        private async Task NavigateNextPageAsync(IEnumerable<WifiInfo> availableNetworks, WifiInfo knownWifi)
        {
            // The wizard, not this page, decides which page follows from the list and the matched
            // network.
            var navigationResult = onboardingWizard.Connectivity.ScanAvailableNetworks(availableNetworks, knownWifi);

            // In settings mode only the URL is taken from the wizard result, and DeviceId is
            // attached again so the next page knows which device to configure.
            if (deviceId != null)
            {
                var navigationParams = new NavigationParameters
                {
                    {"DeviceId", deviceId}
                };

                await NavigationService.NavigateAsync(navigationResult.NavigationUrl, navigationParams).ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Checks networks in list order and stops at the first SSID the repository reports as
        /// known. It then fetches a password with no SSID argument and hands it to the wizard as if
        /// the user had entered it. When WifiSettings is null it returns null at once, without
        /// checking any network and without logging.
        /// </summary>
        private async Task<WifiInfo> GetKnownNetworkAsync(IEnumerable<WifiInfo> availableNetworks)
        {
            WifiInfo knownWifi = null;

            if (onboardingWizard.Connectivity.WifiSettings == null)
            {
                return knownWifi;
            }

            foreach (var network in availableNetworks)
            {
                if (await wifiRepo.CheckKnownWifiAsync(network.Ssid).ConfigureAwait(true))
                {
                    var password = await wifiRepo.GetPasswordForKnownWifiAsync().ConfigureAwait(true);
                    onboardingWizard.Connectivity.FinishEnterPassword(password);
                    knownWifi = network;
                    break;
                }
            }

            // KnownWifiFound is logged as the string form of the bool, for example "True" when a
            // match was found.
            logger.LogInformation(
                TrackableEvent.WizardStepLoaded.ToString(),
                new Dictionary<string, string> {
                    { "Step", "ScanWifi" },
                    { "KnownWifiFound", $"{knownWifi != null}" }
                });

            return knownWifi;
        }

        /// <summary>
        /// Errors are logged and not thrown, so a failed scan yields the empty list. The caller
        /// then skips the known-network lookup and lets the wizard handle zero networks.
        /// </summary>
        private async Task<IEnumerable<WifiInfo>> GetAvailableNetworksAsync(IDeviceConnection device)
        {
            IEnumerable<WifiInfo> availableNetworks = new List<WifiInfo>();

            try
            {
                availableNetworks = await this.deviceCommands.GetAvailableWifisAsync(device).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                logger.LogError(e, $"Could not retrieve available networks for device '{device.SerialNumber}'");
            }

            // The null-conditional leaves NetworkCount as an empty string if the command service
            // returned null.
            logger.LogInformation(
                TrackableEvent.WizardStepLoaded.ToString(),
                new Dictionary<string, string> {
                    { "Step", "ScanWifi" },
                    { "NetworkCount", $"{availableNetworks?.Count()}" }
                });

            return availableNetworks;
        }

        /// <summary>
        /// In settings mode it disconnects only when ChangeWifiViaBleMode is set and a secure
        /// client exists, then goes back with DeviceId. In onboarding mode it disconnects any
        /// selected device, tells the wizard to choose another network, and navigates to whatever
        /// page re-selecting that same device yields.
        /// </summary>
        private async Task NavigateBackAsync()
        {
            if (deviceId != null)
            {
                if (onboardingWizard.StateService.ChangeWifiViaBleMode)
                {
                    if (onboardingWizard.StateService?.SelectedDevice?.JsonRpcClientSecure != null)
                    {
                        await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                    }
                }
                var para = new NavigationParameters
                {
                    {"DeviceId", deviceId}
                };

                await this.NavigationService.GoBackAsync(para).ConfigureAwait(true);
            }
            else
            {
                if (onboardingWizard.StateService.SelectedDevice != null)
                {
                    await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                }

                onboardingWizard.Connectivity.ChooseOtherNetwork();
                // The device passed here is the one disconnected just above. It is re-selected so
                // that the wizard's device step produces the next navigation target.
                var navigationResult = onboardingWizard.Device.SelectDevice(onboardingWizard.StateService.SelectedDevice);
                await this.NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
            }
        }
    }
}
