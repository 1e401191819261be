/*
 * Finishes onboarding when a new controller replaces one that is already registered. It reads the
 * relay count and owning challenge from the connected device and builds the list of devices to
 * create. It then sends one replacement request that pairs those devices with the old primary and
 * secondary devices held in the wizard's state service. On success it runs post-replacement
 * actions and drops cached function lists. On failure it shows a dialog chosen by the result code,
 * and the outcome is kept in the inherited deviceCreatedSuccessfully field.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.FormsServices.DeviceReplacement;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Restore;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    /// <summary>
    /// Connect to network page view model.
    /// </summary>
    public class ConnectAndReplaceToCloudPageViewModel : ConnectToNetworkPageBaseViewModel
    {
        /// <summary>
        /// Only this class receives this service, not the base view model, and it is used only
        /// after a successful replacement.
        /// </summary>
        private readonly IDeviceReplacementService deviceReplacementService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectAndReplaceToCloudPageViewModel"/> class.
        /// </summary>
        public ConnectAndReplaceToCloudPageViewModel(
            SecureOnboardingService deviceOnboardingService,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IUserServiceClient> userServceClientProvider,
            IServiceClientProvider<ISystemServiceClient> systemClientProvider,
            IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
            IOnboardingWizard onboardingWizard,
            IUserInteractionService userInteraction,
            IBaseServices baseServices,
            IRuntimePlatform runtimePlatform,
            ILogger<ConnectToNetworkPageViewModel> logger,
            ISystemKeyHandlingService systemKeyHandlingService,
            IAppStateService appStateService,
            IBackupKeyHandlingService backupKeyHandlingService,
            IDeviceReplacementService deviceReplacementService,
            IDeviceRulesServiceClient deviceRulesClient) : base(
                deviceOnboardingService,
                deviceClientProvider,
                userServceClientProvider,
                systemClientProvider,
                functionClientProvider,
                onboardingWizard,
                userInteraction,
                baseServices,
                logger,
                runtimePlatform,
                systemKeyHandlingService,
                appStateService,
                backupKeyHandlingService,
                deviceRulesClient)
        {
            // Checking here fails at construction, instead of with a NullReferenceException after
            // the server has already performed the replacement.
            this.deviceReplacementService = deviceReplacementService ?? throw new System.ArgumentNullException(nameof(deviceReplacementService));
        }

        /// <inheritdoc/>
        protected override async Task CreateDevicesAsync(IDeviceConnection selectedDevice)
        {
            var devicesToCreate = new List<CreateDeviceDTO>();

            // The relay count goes only to the primary entry. ConfigureAwait(true) resumes on the
            // captured context, which the later dialog calls rely on.
            var relayCount = await deviceOnboardingService.GetRelayCountAsync(selectedDevice).ConfigureAwait(true);

            // The display name uses the device type's enum name as a resource key in the current
            // UI culture; ResourceManager.GetString returns null when no such key exists.
            var primaryDevice = new CreateDeviceDTO
            {
                Name = Translations.ResourceManager.GetString(selectedDevice.OnboardingType.ToDeviceType().ToString(), System.Globalization.CultureInfo.CurrentUICulture),
                SerialNumber = selectedDevice.SerialNumber,
                DeviceType = selectedDevice.OnboardingType.ToDeviceType(),
                NumOfRelays = relayCount,
            };
            // The primary is always the first entry, and its serial number is reused as
            // PrimaryDeviceId in the request.
            devicesToCreate.Add(primaryDevice);

            // For a combination device a second entry is added, using DeviceId as its serial
            // number and zero relays. For example, a primary with 4 relays plus a secondary gives
            // two entries with NumOfRelays 4 and 0.
            if (selectedDevice.SecondaryDevice != null)
            {
                var secondaryDevice = new CreateDeviceDTO
                {
                    Name = Translations.ResourceManager.GetString(selectedDevice.SecondaryDevice.DeviceType.ToString(), System.Globalization.CultureInfo.CurrentUICulture),
                    SerialNumber = selectedDevice.SecondaryDevice.DeviceId,
                    DeviceType = selectedDevice.SecondaryDevice.DeviceType,
                    NumOfRelays = 0,
                };
                devicesToCreate.Add(secondaryDevice);
            }

            // The old side comes from the wizard's state service; PrimaryReplacedDevice is
            // dereferenced, so it must be non-null by now. The old secondary list is passed
            // through as it stands.
            var replaceDeviceDTO = new ReplaceCombinationDeviceDTO()
            {
                // Replace existing
                OldPrimaryDeviceId = onboardingWizard.StateService.PrimaryReplacedDevice.SerialNumber,
                OldCreateDeviceDTOs = onboardingWizard.StateService.SecondaryReplacedDevice,

                // Create new
                PrimaryDeviceId = primaryDevice.SerialNumber,
                CreateDeviceDTOs = devicesToCreate,
                OnboardingDeviceType = selectedDevice.OnboardingType,
                DefaultFunctionName = await FunctionHelper.CreateValidFunctionNameAsync(Translations.RelayDefaultName, FunctionClient).ConfigureAwait(true),
                OwningChallenge = await deviceOnboardingService.GetOnboardingChallengeAsync(selectedDevice).ConfigureAwait(true),
            };

            // A single call replaces the old devices and creates the new ones; its result code
            // drives everything below.
            var result = await deviceOnboardingService.ReplaceCombinationDeviceAsync(replaceDeviceDTO).ConfigureAwait(true);

            // Only OP_SUCCESS counts as success; every other code leaves the flag false.
            deviceCreatedSuccessfully = result.Equals(CreateDeviceResult.OP_SUCCESS);

            if (deviceCreatedSuccessfully)
            {
                // The post-replacement actions receive the same DTO, so they see both the old and
                // the new device identifiers.
                await deviceReplacementService.DoPostReplacementActionsAsync(replaceDeviceDTO).ConfigureAwait(true);

                // The replacement moved the functions to the new controller, so the cached lists are dropped, as
                // after every other change of functions.
                FunctionClient.InvalidateCache();
            }

            // Success falls through every branch without a dialog. Device-limit and
            // onboarding-queue errors get specific messages, and any other code gets the generic
            // failure dialog.
            if (result.Equals(CreateDeviceResult.ERR_DEVICE_LIMIT))
            {
                await userInteraction.DisplayDialogAsync(
                    Translations.DeviceLimitReached,
                    Translations.DeviceLimitReachedDetail,
                    Translations.Ok)
                .ConfigureAwait(true);
            }
            else if (result.Equals(CreateDeviceResult.ERR_NOT_IN_ONBOARDING_QUEUE))
            {
                // This result means the device was not waiting in the onboarding queue; the
                // message asks the user to retry once the device has finished resetting.
                await userInteraction.DisplayDialogAsync(
                    Translations.UnableToPutDeviceIntoOperation,
                    Translations.DeviceIsCurrentlyBeingResetTryAgain,
                    Translations.Ok)
                .ConfigureAwait(true);
            }
            else if (!result.Equals(CreateDeviceResult.OP_SUCCESS))
            {
                // This is the catch-all for unrecognised result codes, so newly added codes land
                // here until they get their own branch.
                await userInteraction.DisplayDialogAsync(
                    Translations.CreateDeviceFailed,
                    Translations.CreateDeviceFailedDetail,
                    Translations.Ok)
                .ConfigureAwait(true);
            }
        }
    }
}
