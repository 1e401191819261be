/*
 * Backs the Alexa section of a device details screen with two toggles: one turns voice control on
 * or off for the device, and one grants or revokes temporary opening via Alexa. InitializeAsync
 * must run first, because it sets CurrentDeviceDetails and loads any stored access record.
 * HandleOnNavigatedToAsync then queries support, skill and permission state and sets both toggles
 * in code. When the user flips a toggle, the matching OnToggle method calls the Alexa service; a
 * success clears the device caches and a failure flips the toggle back. A one-shot flag per toggle
 * keeps values set in code from triggering service calls, and IsBusy is held for the duration of
 * each service call.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using Microsoft.Extensions.Logging;
using Prism.Mvvm;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Core.Alexa;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses;

namespace callerio.biOnyx.Mobile.Views.Device.Details
{
    public class AlexaComponentViewModel : BindableBase, ICommandExecutionContext
    {
        /// <summary>
        /// Reached only through DeviceClient, which is used only to invalidate the detail and
        /// overview caches after a toggle change has gone through.
        /// </summary>
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly AlexaConfiguration alexaConfiguration;
        private readonly IAlexaService alexaService;
        private readonly IUserInteractionService userInteractionService;
        private readonly INavigationServiceExt navigationServiceExt;
        private readonly IDeviceCommunicationFailureService deviceCommunicationFailureService;
        private readonly ILogger<AlexaComponentViewModel> logger;

        private DeviceDetailsDTO currentDeviceDetails;
        private bool deviceSupportsAlexa;
        private bool isAlexaSkillEnabled;
        private bool isActivatingAlexaAllowed;
        private bool isActivateAlexaToggleActive;
        private bool isOpeningViaAlexaToggleActive;
        private bool isBusy;
        /// <summary>
        /// The temporary access record behind opening via Alexa. Its Id is needed to disable or
        /// extend the access, and null means no access is stored.
        /// </summary>
        private ApiAccessDTO alexaApiAccessInfo;
        /// <summary>
        /// Set just before the activate toggle is changed in code, and consumed by the next
        /// OnToggleActivateAlexaSwitchAsync call so that call makes no service request.
        /// </summary>
        private bool isActivatingAlexaToggleValueWasSetProgrammatically;
        /// <summary>
        /// Works the same way for the opening toggle, consumed by
        /// OnToggleOpeningViaAlexaSwitchAsync.
        /// </summary>
        private bool isOpeningViaAlexaToggleValueWasSetProgrammatically;
        private bool isDeviceOnline;

        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        public bool DeviceSupportsAlexa
        {
            get => deviceSupportsAlexa;
            set => SetProperty(ref deviceSupportsAlexa, value);
        }

        public bool IsAlexaSkillEnabled
        {
            get => isAlexaSkillEnabled;
            set => SetProperty(ref isAlexaSkillEnabled, value);
        }

        public bool IsActivatingAlexaAllowed
        {
            get => isActivatingAlexaAllowed;
            set
            {
                // Both enabled states and both opacities depend on this value, so all four are
                // re-raised.
                SetProperty(ref isActivatingAlexaAllowed, value);
                RaisePropertyChanged(nameof(IsOpeningViaAlexaToggleEnabled));
                RaisePropertyChanged(nameof(IsActivateAlexaToggleEnabled));
                RaisePropertyChanged(nameof(AlexaToggleOpacity));
                RaisePropertyChanged(nameof(OpeningViaAlexaToggleOpacity));
            }
        }

        /// <summary>
        /// Voice control can be switched only while the device is online and the account allows
        /// activation.
        /// </summary>
        public bool IsActivateAlexaToggleEnabled => IsDeviceOnline && IsActivatingAlexaAllowed;

        public bool IsActivateAlexaToggleActive
        {
            get => isActivateAlexaToggleActive;
            set
            {
                // The opening toggle's enabled state reads this value when the firmware API
                // version is 7 or above, so it is re-raised here.
                SetProperty(ref isActivateAlexaToggleActive, value);
                RaisePropertyChanged(nameof(IsOpeningViaAlexaToggleEnabled));
                RaisePropertyChanged(nameof(OpeningViaAlexaToggleOpacity));
            }
        }

        public bool IsOpeningViaAlexaToggleEnabled
        {
            get
            {
                if (!IsDeviceOnline)
                {
                    return false;
                }

                // A null CurrentDeviceDetails or a null version makes the lifted comparison false.
                // For example, version 7 with voice control off gives false, while version 6 with
                // activation allowed gives true whatever the activate toggle shows.
                if (CurrentDeviceDetails?.FirmwareAppApiVersion >= 7)
                {
                    return IsActivateAlexaToggleActive;
                }
                return IsActivatingAlexaAllowed;
            }
        }

        public bool IsOpeningViaAlexaToggleActive
        {
            get => isOpeningViaAlexaToggleActive;
            set => SetProperty(ref isOpeningViaAlexaToggleActive, value);
        }

        /// <summary>
        /// When no access record exists, the format argument is null and string.Format renders it
        /// as empty text after the translated prefix.
        /// </summary>
        public string AlexaActiveToText => string.Format(Translations.ActiveUntil, AlexaApiAccessInfo?.UnlockUntil.ToShortDateString());

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public DeviceDetailsDTO CurrentDeviceDetails
        {
            get => currentDeviceDetails;
            set
            {
                SetProperty(ref currentDeviceDetails, value);
                RaisePropertyChanged(nameof(IsOpeningViaAlexaToggleEnabled));
                RaisePropertyChanged(nameof(OpeningViaAlexaToggleOpacity));
            }
        }

        public ApiAccessDTO AlexaApiAccessInfo
        {
            get => alexaApiAccessInfo;
            set
            {
                SetProperty(ref alexaApiAccessInfo, value);
                // The expiry text is derived from this record, so it is re-raised on every
                // replacement, including a reset to null.
                RaisePropertyChanged(nameof(AlexaActiveToText));
            }
        }

        /// <summary>
        /// Both setup methods set this in their finally blocks, so it becomes true even when setup
        /// failed or navigated away.
        /// </summary>
        public bool IsInitialized { get; set; }

        public AlexaComponentViewModel(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IAlexaService alexaService,
            AlexaConfiguration alexaConfiguration,
            IUserInteractionService userInteractionService,
            INavigationServiceExt navigationServiceExt,
            IDeviceCommunicationFailureService deviceCommunicationFailureService,
            ILogger<AlexaComponentViewModel> logger)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.alexaService = alexaService ?? throw new ArgumentNullException(nameof(alexaService));
            this.alexaConfiguration = alexaConfiguration ?? throw new ArgumentNullException(nameof(alexaConfiguration));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.navigationServiceExt = navigationServiceExt ?? throw new ArgumentNullException(nameof(navigationServiceExt));
            this.deviceCommunicationFailureService = deviceCommunicationFailureService;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // The extend command runs ExtendAlexaActivationAsync through this view model's command
            // execution context.
            ExtendAlexaActivationCommand = this.CreateCommand(ExtendAlexaActivationAsync);
        }

        public bool IsDeviceOnline
        {
            get => isDeviceOnline;
            set
            {
                SetProperty(ref isDeviceOnline, value);
                // Being offline disables both toggles, so both enabled states are re-raised.
                RaisePropertyChanged(nameof(IsOpeningViaAlexaToggleEnabled));
                RaisePropertyChanged(nameof(IsActivateAlexaToggleEnabled));
            }
        }

        /// <summary>
        /// Dims the activate toggle to half opacity while it is disabled.
        /// </summary>
        public double AlexaToggleOpacity => IsActivateAlexaToggleEnabled ? 1 : 0.5;

        public double OpeningViaAlexaToggleOpacity => IsOpeningViaAlexaToggleEnabled ? 1 : 0.5;

        public ICommand ExtendAlexaActivationCommand { get; }

        /// <summary>
        /// Reads the session-stored access record for the device, passing the device's own
        /// AlexaApiAccess as input. A ForbiddenException leads to the logged-out page, and any
        /// other error, including a null deviceDetails failing on Id, is shown as a connection
        /// error.
        /// </summary>
        public async Task InitializeAsync(DeviceDetailsDTO deviceDetails)
        {
            try
            {
                CurrentDeviceDetails = deviceDetails;
                AlexaApiAccessInfo = alexaService.GetAlexaApiAccessDtoFromSessionStorage(CurrentDeviceDetails.Id, CurrentDeviceDetails.AlexaApiAccess);
            }
            catch (ForbiddenException)
            {
                await navigationServiceExt.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return;
            }
            catch (Exception e)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
                return;
            }
            finally
            {
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Requires InitializeAsync to have set CurrentDeviceDetails first. Exceptions from setup
        /// are handled here, because SetupAlexaDetailsAsync has no catch of its own.
        /// </summary>
        public async Task HandleOnNavigatedToAsync()
        {
            try
            {
                await SetupAlexaDetailsAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await navigationServiceExt.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return;
            }
            catch (Exception e)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
                return;
            }
            finally
            {
                IsInitialized = true;
            }
        }

        public async Task OnToggleActivateAlexaSwitchAsync()
        {
            // A change made in code through SetActivateAlexaToggleProgrammatically is acknowledged
            // once and ignored, so it never reaches the service.
            if (isActivatingAlexaToggleValueWasSetProgrammatically)
            {
                isActivatingAlexaToggleValueWasSetProgrammatically = false;
                return;
            }

            // The property already holds the new value, so it tells whether the user switched the
            // toggle on or off.
            await OnUserToggledActivateAlexaAsync(IsActivateAlexaToggleActive).ConfigureAwait(true);
        }

        private async Task OnUserToggledActivateAlexaAsync(bool toggleActive)
        {
            bool overviewChanged;
            if (toggleActive)
            {
                overviewChanged = await HandleActivateAlexaToggleActivationAsync().ConfigureAwait(true);
            }
            else
            {
                overviewChanged = await HandleActivateAlexaToggleDeactivationAsync().ConfigureAwait(true);
            }

            // On success, this device's details and the overview are evicted from the cache so the
            // next load shows the new state. On failure, the toggle is flipped back in code, and
            // the flag this sets makes the resulting toggle event return without running the
            // opposite action.
            if (overviewChanged)
            {
                DeviceClient.InvalidateDetailsCacheForDevices(new[] {CurrentDeviceDetails.Id});
                DeviceClient.InvalidateOverviewCache();
            }
            else
            {
                SetActivateAlexaToggleProgrammatically(!toggleActive);
            }
        }

        public async Task OnToggleOpeningViaAlexaSwitchAsync()
        {
            if (isOpeningViaAlexaToggleValueWasSetProgrammatically)
            {
                isOpeningViaAlexaToggleValueWasSetProgrammatically = false;
                return;
            }

            // Reads the backing field, which holds the same value as
            // IsOpeningViaAlexaToggleActive.
            await OnUserToggledOpeningViaAlexaAsync(isOpeningViaAlexaToggleActive).ConfigureAwait(true);
        }

        private async Task OnUserToggledOpeningViaAlexaAsync(bool toggleActive)
        {
            bool overviewChanged;
            if (toggleActive)
            {
                overviewChanged = await HandleOpeningViaAlexaToggleActivationAsync().ConfigureAwait(true);
            }
            else
            {
                overviewChanged = await HandleOpeningViaAlexaToggleDeactivationAsync().ConfigureAwait(true);
            }

            if (overviewChanged)
            {
                DeviceClient.InvalidateDetailsCacheForDevices(new[] {CurrentDeviceDetails.Id});
                DeviceClient.InvalidateOverviewCache();
            }
            else
            {
                SetOpeningViaAlexaToggleProgrammatically(!toggleActive);
            }
        }

        public void SetActivateAlexaToggleProgrammatically(bool toggleValue)
        {
            // The flag is set only when the value actually changes. If the value stayed the same,
            // no toggle event would follow, and the flag would swallow the user's next real
            // change.
            if (toggleValue != IsActivateAlexaToggleActive)
            {
                isActivatingAlexaToggleValueWasSetProgrammatically = true;
                IsActivateAlexaToggleActive = toggleValue;
            }
        }

        public void SetOpeningViaAlexaToggleProgrammatically(bool toggleValue)
        {
            if (toggleValue != IsOpeningViaAlexaToggleActive)
            {
                isOpeningViaAlexaToggleValueWasSetProgrammatically = true;
                IsOpeningViaAlexaToggleActive = toggleValue;
            }
        }

        /// <summary>
        /// Returns true unless a general exception occurs. A ForbiddenException also returns true,
        /// so the caller invalidates caches instead of reverting the toggle.
        /// </summary>
        private async Task<bool> HandleActivateAlexaToggleActivationAsync()
        {
            var isSuccess = true;
            IsBusy = true;
            try
            {
                // Enable voice command for device
                await alexaService.UpdateIsAlexaEnabledAsync(CurrentDeviceDetails.Id, true).ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await navigationServiceExt.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return isSuccess;
            }
            catch (Exception e)
            {
                logger.LogError(e, "HandleActivateAlexaToggleActivationAsync - Error while activating Alexa");
                isSuccess = false;
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
                return isSuccess;
            }
            finally
            {
                IsBusy = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Removes temporary opening access before turning voice control off. If the removal fails,
        /// voice control stays on and false makes the caller switch the activate toggle back on.
        /// </summary>
        private async Task<bool> HandleActivateAlexaToggleDeactivationAsync()
        {
            var isSuccess = true;
            IsBusy = true;
            try
            {
                // If temporary access is given, disable it as well
                if (IsOpeningViaAlexaToggleActive)
                {
                    var removeFeedbackModel =
                        await alexaService.DisableOpeningViaAlexaAsync(CurrentDeviceDetails.Id, AlexaApiAccessInfo.Id).ConfigureAwait(true);
                    if (!removeFeedbackModel.IsSuccessful)
                    {
                        isSuccess = false;
                    }
                    else
                    {
                        // Clears storage, the property and the opening toggle together, so the
                        // screen and any later setup agree that no access exists.
                        alexaService.StoreAlexaApiAccessDtoInSessionStorage(CurrentDeviceDetails.Id, null);
                        AlexaApiAccessInfo = null;
                        SetOpeningViaAlexaToggleProgrammatically(false);
                    }
                }

                // Disable voice command for device afterwards if remove of api access was succesfull
                if (isSuccess)
                {
                    await alexaService.UpdateIsAlexaEnabledAsync(CurrentDeviceDetails.Id, false).ConfigureAwait(true);
                }
            }
            catch (ForbiddenException)
            {
                await navigationServiceExt.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return isSuccess;
            }
            catch (Exception e)
            {
                logger.LogError(e, "HandleActivateAlexaToggleDeactivationAsync - Error while deactivating Alexa");
                isSuccess = false;
                // Deactivation errors go to the device communication failure handler with a popup,
                // rather than the connection error display used when activating.
                await deviceCommunicationFailureService.HandleDeviceCommunicationTimedOutAsync(CurrentDeviceDetails.Id, showInfoPopup: true, e)
                    .ConfigureAwait(true);
                return isSuccess;
            }
            finally
            {
                IsBusy = false;
            }

            return isSuccess;
        }

        private async Task<bool> HandleOpeningViaAlexaToggleActivationAsync()
        {
            var isSuccess = true;

            // The information dialog is awaited before the busy state and the service call, so the
            // request is made only after the user dismisses it.
            await userInteractionService.DisplayDialogAsync(
                Translations.InfoAlexaSkillTitle,
                Translations.InfoAlexaSkillMessage,
                Translations.Ok).ConfigureAwait(true);

            IsBusy = true;
            try
            {
                var unlockTemporaryAccessResponse = await alexaService.EnableOpeningViaAlexaAsync(CurrentDeviceDetails.Id).ConfigureAwait(true);
                // An unsuccessful response leaves storage and AlexaApiAccessInfo untouched and
                // returns false, so the caller switches the toggle back off.
                if (!unlockTemporaryAccessResponse.IsSuccessful)
                {
                    isSuccess = false;
                    return isSuccess;
                }

                // The expiry is computed locally from the configured span. For example, a 24 hour
                // span gives the same UTC time on the following day.
                var newApiAccessDto = new ApiAccessDTO
                {
                    Id = unlockTemporaryAccessResponse.Result.AccessId,
                    UnlockUntil = DateTime.UtcNow.Add(alexaConfiguration.ApiAccessTimeSpan)
                };
                // Stored per device so that InitializeAsync can restore it, and through it the
                // opening toggle state, on a later visit.
                alexaService.StoreAlexaApiAccessDtoInSessionStorage(CurrentDeviceDetails.Id, newApiAccessDto);
                AlexaApiAccessInfo = newApiAccessDto;
            }
            catch (ForbiddenException)
            {
                await navigationServiceExt.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return isSuccess;
            }
            catch (Exception e)
            {
                logger.LogError(e, "HandleOpeningViaAlexaToggleActivationAsync - Error while handling activation of opening via Alexa");
                isSuccess = false;
                await deviceCommunicationFailureService.HandleDeviceCommunicationTimedOutAsync(CurrentDeviceDetails.Id, showInfoPopup: true, e)
                    .ConfigureAwait(true);
                return isSuccess;
            }
            finally
            {
                IsBusy = false;
            }

            return isSuccess;
        }

        private async Task<bool> HandleOpeningViaAlexaToggleDeactivationAsync()
        {
            var isSuccess = true;

            IsBusy = true;
            try
            {
                var removeFeedbackModel =
                    await alexaService.DisableOpeningViaAlexaAsync(CurrentDeviceDetails.Id, AlexaApiAccessInfo.Id).ConfigureAwait(true);
                if (!removeFeedbackModel.IsSuccessful)
                {
                    isSuccess = false;
                    return isSuccess;
                }

                // Storage and the property are cleared only after the service reports success;
                // otherwise the record is kept and the toggle is reverted.
                alexaService.StoreAlexaApiAccessDtoInSessionStorage(CurrentDeviceDetails.Id, null);
                AlexaApiAccessInfo = null;
            }
            catch (ForbiddenException)
            {
                await navigationServiceExt.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return isSuccess;
            }
            catch (Exception e)
            {
                logger.LogError(e, "HandleOpeningViaAlexaToggleActivationAsync - Error while handling deactivation of opening via Alexa");
                isSuccess = false;
                await deviceCommunicationFailureService.HandleDeviceCommunicationTimedOutAsync(CurrentDeviceDetails.Id, showInfoPopup: true, e)
                    .ConfigureAwait(true);
                return isSuccess;
            }
            finally
            {
                IsBusy = false;
            }

            return isSuccess;
        }

        private async Task SetupAlexaDetailsAsync()
        {
            // Only controller devices get Alexa details. Other devices return before IsBusy is
            // set, leaving every flag at its current value.
            if (!DeviceTypeHelper.IsController(CurrentDeviceDetails.DeviceType))
            {
                return;
            }

            IsBusy = true;

            try
            {
                var deviceSupportsAlexa = await alexaService.IsDeviceSupportingAlexaAsync(CurrentDeviceDetails).ConfigureAwait(true);
                DeviceSupportsAlexa = deviceSupportsAlexa;

                // Unsupported devices skip the skill and permission queries, and the finally block
                // still clears IsBusy.
                if (!DeviceSupportsAlexa)
                {
                    return;
                }

                // Check if Alexa Skill is enabled for account
                var alexaSkillEnabled = await alexaService.IsAlexaSkillEnabledAsync().ConfigureAwait(true);
                IsAlexaSkillEnabled = alexaSkillEnabled;

                var activatingAlexaAllowed = await alexaService.IsActivatingAlexaAllowedAsync().ConfigureAwait(true);
                IsActivatingAlexaAllowed = activatingAlexaAllowed;

                // Setup toggle state
                SetActivateAlexaToggleProgrammatically(CurrentDeviceDetails.IsAlexaEnabled);

                // Opening Via Alexa can only be activated if Storage contains the ApiAccessDto (for the opening via Alexa) reference
                SetOpeningViaAlexaToggleProgrammatically(AlexaApiAccessInfo != null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces the access record with the one the service returns, which also refreshes the
        /// expiry text. It requires an existing record, whose Id identifies the access to extend.
        /// Unlike the toggle handlers, it does not touch storage or the caches here.
        /// </summary>
        private async Task ExtendAlexaActivationAsync()
        {
            IsBusy = true;

            try
            {
                var apiAccessDto = await alexaService.ExtendOpeningViaAlexaAsync(CurrentDeviceDetails.Id, AlexaApiAccessInfo.Id).ConfigureAwait(true);
                AlexaApiAccessInfo = apiAccessDto;
            }
            catch (ForbiddenException)
            {
                await navigationServiceExt.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error while extending Alexa activation");
                await deviceCommunicationFailureService.HandleDeviceCommunicationTimedOutAsync(CurrentDeviceDetails.Id, showInfoPopup: true, e)
                    .ConfigureAwait(true);
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
