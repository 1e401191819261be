/*
 * Shows the result of one onboarding step and lets the user continue or cancel. Initialize first
 * checks whether the device is blocked, builds the list of relay functions from either navigation
 * parameters or the cloud, and picks the texts for the current onboarding state. It then marks the
 * device and any secondary device as newly onboarded and asks the device service to finish
 * local-mode onboarding, with a retry or exit dialog on failure. In local mode it last tries to
 * reconnect. Wizard state and the app connection are shared through onboardingWizard.StateService
 * and BaseServices.appStateService.
 */
using callerio.biOnyx.Shared.Models.DTO.Relay;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Controls.Functions;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.DeviceUpdate;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile.Views.Onboarding.OnboardingSuccess
{
    public class OnboardingSuccessPageViewModel : PageViewModel, IInitialize
    {
        private const string Tag = nameof(OnboardingSuccessPageViewModel);

        private readonly IServiceClientProvider<IFunctionServiceClient> functionClientProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<OnboardingSuccessPageViewModel> logger;
        private readonly IHapticFeedback hapticFeedback;
        private readonly IIotDeviceStatusService iotDeviceStatusService;

        /// <summary>
        /// Reads the provider's current client on every access instead of keeping one, so calls use
        /// whatever client the provider holds at that moment.
        /// </summary>
        private IFunctionServiceClient FunctionClient => functionClientProvider.ServiceClient;
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        private UserDTO user;
        /// <summary>
        /// Copied from the wizard in Initialize; InitTranslations switches on it, so it must be set
        /// first.
        /// </summary>
        private OnboardingState successState;

        private string guide;
        private string next;
        private string buttonTitle;
        private bool isFinished;
        private bool isTorredex;
        private bool displayDoneIcons;

        /// <summary>
        /// Stays false until Initialize finishes the local-mode reconnect, or it becomes true at
        /// once when not in local mode.
        /// </summary>
        private bool isConnected;

        private IList<FunctionViewModel> functions;

        public ICommand ContinueCommand { get; set; }

        public ICommand BackCommand { get; set; }

        public OnboardingState SuccessState
        {
            get => successState;
            set => SetProperty(ref successState, value);
        }

        public string Guide
        {
            get => guide;
            set => SetProperty(ref guide, value);
        }

        public string Next
        {
            get => next;
            set => SetProperty(ref next, value);
        }

        public string ButtonTitle
        {
            get => buttonTitle;
            set => SetProperty(ref buttonTitle, value);
        }

        /// <summary>
        /// Has no backing field: true only when Functions is non-null and has at least one item, so
        /// a null list and an empty list both hide the section.
        /// </summary>
        public bool FunctionsToShow => Functions?.Any() == true;

        public bool IsFinished
        {
            get => isFinished;
            set => SetProperty(ref isFinished, value);
        }

        public bool DisplayDoneIcons
        {
            get => displayDoneIcons;
            set => SetProperty(ref displayDoneIcons, value);
        }

        public bool IsConnected
        {
            get => isConnected;
            set => SetProperty(ref isConnected, value);
        }

        public bool IsTorredex
        {
            get => isTorredex;
            set => SetProperty(ref isTorredex, value);
        }

        public IList<FunctionViewModel> Functions
        {
            get => functions;
            set
            {
                SetProperty(ref functions, value);
                // Needed because FunctionsToShow is computed from Functions and would not
                // otherwise notify the view.
                RaisePropertyChanged(nameof(FunctionsToShow));
            }
        }

        public UserDTO CurrentUser
        {
            get => user;
            set => SetProperty(ref user, value);
        }

        public OnboardingSuccessPageViewModel(
            IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IOnboardingWizard onboardingWizard,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<OnboardingSuccessPageViewModel> logger,
            IHapticFeedback hapticFeedback,
            IIotDeviceStatusService iotDeviceStatusService) : base(baseServices)
        {
            this.hapticFeedback = hapticFeedback;
            this.functionClientProvider = functionClientProvider ?? throw new ArgumentNullException(nameof(functionClientProvider));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.iotDeviceStatusService = iotDeviceStatusService ?? throw new ArgumentNullException(nameof(iotDeviceStatusService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            ContinueCommand = this.CreateCommand(OnContinueCommandAsync);

            BackCommand = this.CreateCommand(OnBackCommandAsync);

            IsConnected = false;
        }

        /// <summary>
        /// The order of steps matters. The blocked check runs first so that both ways of filling
        /// Functions can use its result. SuccessState is set before InitTranslations, and the
        /// default flags are set before it too, so that it can override them. Finishing local-mode
        /// onboarding runs before the connection step.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            var hideFunctions = await NeedsHideFunctionsAsync().ConfigureAwait(true);

            // First() requires at least one function in the passed sequence and throws on an empty
            // one; only the first function's DeviceId decides the Torredex flag for all of them.
            if (parameters.TryGetValue("RelayFunctions", out IEnumerable<FunctionOverviewDTO> createdFunctions))
            {
                // Must finish before CreateFunctionViewModels, because each FunctionViewModel
                // captures IsTorredex at construction time.
                await IsTorredexAsync(createdFunctions.First().DeviceId).ConfigureAwait(true);

                Functions = CreateFunctionViewModels(createdFunctions, hideFunctions);
            }
            else
            {
                // Only SensorBox and ActorBox devices fetch functions here; for other types
                // Functions stays unset and FunctionsToShow is false. The Torredex flag comes from
                // the selected device, not from the cloud.
                if (onboardingWizard.StateService.SelectedDevice.OnboardingType is OnboardingDeviceType.SensorBox or OnboardingDeviceType.ActorBox)
                {
                    try
                    {
                        IsTorredex = onboardingWizard.StateService.SelectedDevice.IsTorredex;

                        var deviceFunctions = await FunctionClient.GetFunctionsForDeviceAsync(onboardingWizard.StateService.SelectedDevice.SerialNumber).ConfigureAwait(true);

                        Functions = CreateFunctionViewModels(deviceFunctions, hideFunctions);
                    }
                    catch (Exception)
                    {
                        // A failed fetch is logged at information level only, and Functions keeps
                        // its previous value.
                        logger.LogInformation("No Function found for device " + onboardingWizard.StateService.SelectedDevice.SerialNumber);
                    }
                }
            }

            SuccessState = onboardingWizard.StateService.CurrentOnboardingState;

            // These are defaults: InitTranslations sets IsFinished to true in its default case and
            // turns DisplayDoneIcons off for DLineCombi.
            IsFinished = false;

            DisplayDoneIcons = true;

            iotDeviceStatusService.SetDeviceOnlineStatus(onboardingWizard.StateService.SelectedDevice.SerialNumber, DeviceOnlineStatus.NewlyOnboarded, false);

            // The secondary device is marked by its DeviceId, and only when one is present.
            if (onboardingWizard.StateService.SelectedDevice.SecondaryDevice?.DeviceId != null)
            {
                iotDeviceStatusService.SetDeviceOnlineStatus(onboardingWizard.StateService.SelectedDevice.SecondaryDevice.DeviceId, DeviceOnlineStatus.NewlyOnboarded, false);
            }

            InitTranslations();

            // This call can show dialogs and navigate away on failure; control still returns here
            // afterwards and continues to the connection step.
            await FinishLocalModeOnboardingAsync().ConfigureAwait(true);

            if (onboardingWizard.StateService.SelectedDevice != null && IsLocalMode)
            {
                await ChangeServiceOrReconnectAsync().ConfigureAwait(true);
            }
            else
            {
                IsConnected = true;
            }
        }

        private async Task ChangeServiceOrReconnectAsync()
        {
            // Asks the selected device to reconnect after a service change, identified by the
            // fixed identifier string; the result becomes IsConnected.
            var hasReconnected = await onboardingWizard.StateService.SelectedDevice.TryReconnectAfterServiceChangeAsync("3ed1bb00-c0c9-4674-91f9-c2f0afce273c").ConfigureAwait(true);

            IsConnected = hasReconnected;

            if (!IsConnected)
            {
                // On failure the current connection is closed before it is cleared. The system id
                // and location are also cleared, so the reconnect search page starts without the
                // old connection state.
                await BaseServices.appStateService.CurrentDeviceConnection.DisconnectAsync().ConfigureAwait(true);

                BaseServices.appStateService.CurrentDeviceConnection = null;
                BaseServices.appStateService.ClearSystemIdAndLocation();

                // try reconnect
                await NavigationService.NavigateAsync("SearchDeviceForReconnectPage").ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Sets IsTorredex from the cloud. On any error it logs and falls back to false, so the
        /// function view models can still be built.
        /// </summary>
        private async Task IsTorredexAsync(string deviceId)
        {
            try
            {
                var isTorredex = await DeviceClient.IsTorredexAsync(deviceId).ConfigureAwait(true);

                IsTorredex = isTorredex;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot get device production information form the cloud.");

                IsTorredex = false;
            }
        }

        /// <summary>
        /// Maps the onboarding state to button, next-step and guide texts. Fingerprint and
        /// Controller offer Continue with a next step, while the other states offer Done with no
        /// next step. For example, DLineCombi with an empty SecondaryDeviceName puts the selected
        /// device's serial number into the guide; otherwise it puts in the secondary device's name.
        /// DLineCombi also hides the done icons.
        /// </summary>
        private void InitTranslations()
        {
            switch (SuccessState)
            {
                case OnboardingState.Fingerprint:
                    ButtonTitle = Translations.Continue;
                    Next = Translations.ConnectActor;
                    Guide = Translations.OnboardingSuccessGuideFS;
                    break;
                case OnboardingState.Controller:
                    ButtonTitle = Translations.Continue;
                    Next = Translations.ConnectFingersensor;
                    Guide = Translations.OnboardingSuccessGuideAC;
                    break;
                case OnboardingState.DLineCombi:
                    ButtonTitle = Translations.Done;
                    Next = string.Empty;
                    if (string.IsNullOrEmpty(onboardingWizard.StateService.SecondaryDeviceName))
                    {
                        Guide = string.Format(CultureInfo.InvariantCulture, Translations.OnboardingSuccessGuideDLine, onboardingWizard.StateService.SelectedDevice.SerialNumber);
                    }
                    else
                    {
                        Guide = string.Format(CultureInfo.InvariantCulture, Translations.OnboardingSuccessGuideDLine, onboardingWizard.StateService.SecondaryDeviceName);
                    }
                    DisplayDoneIcons = false;
                    break;
                case OnboardingState.Gateway:
                    ButtonTitle = Translations.Done;
                    Next = string.Empty;
                    Guide = Translations.OnboardingSuccessGuideGw;
                    break;
                default:
                    ButtonTitle = Translations.Done;
                    Next = string.Empty;
                    Guide = Translations.OnboardingSuccessGuide;
                    IsFinished = true;
                    break;
            }
        }

        /// <summary>
        /// Returns an empty list, not null, when functions must be hidden. Otherwise it drops
        /// functions whose Operation is None: three DTOs with one None become two view models. The
        /// update, reset, key, alert and failure services are passed as null, and the current
        /// IsTorredex value is passed to each view model when it is built.
        /// </summary>
        private IList<FunctionViewModel> CreateFunctionViewModels(IEnumerable<FunctionOverviewDTO> createdFunctions, bool hideFunctions)
        {
            if (hideFunctions)
            {
                return new List<FunctionViewModel>();
            }

            return createdFunctions
                .Where(function => function.Operation != RelayOperationEnum.None)
                .Select(function => new FunctionViewModel(function, FunctionClient, userInteractionService, hapticFeedback, default(IDeviceUpdateService), default(IDeviceResetService), default(INoBackupKeyManager), default(IStatusCodeAlertService), default(IDeviceCommunicationFailureService), IsTorredex))
                .ToList();
        }

        /// <summary>
        /// The wizard decides where to go after this success step; this method only navigates
        /// there.
        /// </summary>
        private async Task OnContinueCommandAsync()
        {
            var nextDestination = onboardingWizard.OnboardingSuccess();

            await NavigationService.NavigateAsync(nextDestination).ConfigureAwait(true);
        }

        /// <summary>
        /// Leaves onboarding only when the confirmation dialog returns true. In that case it
        /// navigates to the destination returned by the wizard's exit call; otherwise the page
        /// stays.
        /// </summary>
        private async Task OnBackCommandAsync()
        {
            if (await userInteractionService.DisplayDialogAsync(Translations.CancelOnboardingTitle, Translations.CancelOnboardingMessage, Translations.Cancel, Translations.Resume).ConfigureAwait(true))
            {
                var nextDestination = await onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);

                await NavigationService.NavigateAsync(nextDestination).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Returns true only when the device details report Blocked or
        /// BlockedDueToMissingEmergencyUser. If there is no serial number, or the details call
        /// fails, it logs the error and returns false, so functions are shown.
        /// </summary>
        private async Task<bool> NeedsHideFunctionsAsync()
        {
            var hideFunctions = false;
            string deviceId = null;

            try
            {
                deviceId = onboardingWizard.StateService.SelectedDevice?.SerialNumber;
                if (!string.IsNullOrEmpty(deviceId))
                {
                    var details = await DeviceClient.GetDeviceDetailsAsync(deviceId).ConfigureAwait(true);
                    var systemStatus = details.SystemStatus;
                    hideFunctions = systemStatus is DeviceSystemStatus.Blocked or DeviceSystemStatus.BlockedDueToMissingEmergencyUser;
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, nameof(OnboardingSuccessPageViewModel) + "." + nameof(NeedsHideFunctionsAsync) + ": unable to get SystemStatus for Device[" + deviceId + "]");
            }

            return hideFunctions;
        }

        /// <summary>
        /// The finally block runs whether the service returned false or threw, so both cases lead
        /// to the same error dialog. Retry calls this method again, so each retry nests and the
        /// outer call returns only after a success or a cancel. Cancel exits onboarding and
        /// navigates to the wizard's exit destination.
        /// </summary>
        private async Task FinishLocalModeOnboardingAsync()
        {
            var success = false;
            try
            {
                try
                {
                    success = await DeviceClient.FinishLocalModeOnboardingAsync().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    // The serial number is read null-safely because it is only needed for the log
                    // message.
                    var deviceId = onboardingWizard.StateService.SelectedDevice?.SerialNumber;
                    this.logger.LogError(ex, nameof(OnboardingSuccessPageViewModel) + ".FinishLocalModeOnboarding: unable to finish local mode onboarding for Device[" + deviceId + "]");
                }
            }
            finally
            {
                // success is true only when the service call itself returned true; a caught
                // exception leaves it false.
                if (!success)
                {
                    if (await this.userInteractionService.DisplayDialogAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, Translations.Retry, Translations.Cancel).ConfigureAwait(true))
                    {
                        await FinishLocalModeOnboardingAsync().ConfigureAwait(true);
                    }
                    else
                    {
                        var nextDestination = await onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
                        await this.NavigationService.NavigateAsync(nextDestination).ConfigureAwait(true);
                    }
                }
            }
        }
    }
}
