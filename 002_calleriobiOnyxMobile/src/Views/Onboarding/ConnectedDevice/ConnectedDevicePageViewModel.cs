/*
 * Backs the onboarding step after a device is connected: it reads the selected device from the
 * onboarding wizard's state, exposes its onboarding type, and moves forward or back. On arrival,
 * Master2, AdaptivePM and eAssistCombi devices not in inverse combi onboarding skip the page. They
 * go back when the "IsGoingBackBool" parameter is true and advance at once otherwise; every other
 * type just unlocks Next. Advancing sets the device's onboarding mode from app state, then
 * navigates to the wizard's connect step. A ForbiddenException leads to UserLoggedOutPage; any
 * other failure shows a connection error, disconnects and returns to device search.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectedDevice
{
    public class ConnectedDevicePageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IAppStateService appStateService;
        private readonly ILogger<ConnectedDevicePageViewModel> logger;
        private readonly IUserInteractionService userInteractionService;
        private readonly IDeviceOnboardingCommandService onboardingCommandService;
        /// <summary>
        /// Set from the selected device on each arrival; SetProperty raises change notification for
        /// bindings.
        /// </summary>
        private OnboardingDeviceType currentDeviceType;

        public ConnectedDevicePageViewModel(
            IOnboardingWizard onboardingWizard,
            IBaseServices baseServices,
            IDeviceOnboardingCommandService onboardingCommandService,
            IUserInteractionService userInteractionService,
            IAppStateService appStateService,
            ILogger<ConnectedDevicePageViewModel> logger)
            : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.onboardingCommandService = onboardingCommandService ?? throw new ArgumentNullException(nameof(onboardingCommandService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            BackCommand = this.CreateCommand(OnBackAsync);
            // ObservesProperty re-evaluates CanExecuteFunction whenever IsBusy changes, so
            // toggling IsBusy alone enables or disables Next.
            GoNextCommand = this.CreateCommand(OnGoNextAsync, CanExecuteFunction).ObservesProperty(() => IsBusy);

            // IsBusy is initially set to true and acts as disabled state for Next button.
            // Next step of onboarding must not be executed until device type
            // is confirmed or next button will break.
            IsBusy = true;
        }

        public ICommand BackCommand { get; set; }

        public ICommand GoNextCommand { get; set; }

        public OnboardingDeviceType CurrentDeviceType
        {
            get => currentDeviceType;
            set => SetProperty(ref currentDeviceType, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Reset on each arrival because an earlier OnGoNextAsync's finally block may have left
            // it false.
            IsBusy = true;

            // Thrown synchronously during navigation; every later step dereferences
            // SelectedDevice.
            if (onboardingWizard.StateService.SelectedDevice is null)
            {
                throw new InvalidOperationException("No device selected in onboardingWizard stateService");
            }

            CurrentDeviceType = onboardingWizard.StateService.SelectedDevice.OnboardingType;

            bool isVariousDeviceType = CurrentDeviceType switch
            {
                OnboardingDeviceType.Master2 => true,
                OnboardingDeviceType.AdaptivePM => true,
                OnboardingDeviceType.eAssistCombi => true,
                _ => false
            };

            // For Multi DeviceTypes, the logic is already taken care of in each corresponding class.
            if (isVariousDeviceType && !onboardingWizard.StateService.SelectedDevice.IsInverseCombiOnboarding)
            {
                // The connectedDevicePage is also the default Wizard Step for connecting to an existing device
                // In case we want the user to switch devices we want to return him to the list of available devices
                // So we go back.
                if (parameters.TryGetValue("IsGoingBackBool", out bool goingBackBool) && goingBackBool == true)
                {
                    // Fire-and-forget because OnNavigatedTo is synchronous. IsBusy stays true on
                    // this path, so Next remains disabled while the page leaves.
                    NavigationService.GoBackAsync().SafeFireAndForget();
                }
                else // If he went to this page in the logic, we use it to forward him
                {
                    // OnGoNextAsync manages IsBusy itself and clears it in its finally block.
                    OnGoNextAsync().SafeFireAndForget();
                }
            }
            else
            {
                // Only non-skipped device types reach this branch, which enables Next.
                IsBusy = false;
            }
        }

        private async Task OnBackAsync()
        {
            try
            {
                // Disconnect failures are logged and swallowed so the user still reaches device
                // search.
                await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Disconnect device failed!");
            }

            // The wizard supplies the navigation target for the device search step, and the page
            // navigates to whatever it returns.
            var wizardNavigationResult = onboardingWizard.Device.SearchDevices(null);
            await NavigationService.NavigateAsync(wizardNavigationResult).ConfigureAwait(true);
        }

        /// <summary>
        /// Next is enabled only when not busy. For example, right after construction IsBusy is
        /// true, so Next stays disabled until OnNavigatedTo clears it.
        /// </summary>
        private bool CanExecuteFunction() => !IsBusy;

        private async Task OnGoNextAsync()
        {
            IsBusy = true;

            try
            {
                // If setting the mode throws, the wizard's connect step is never requested, and
                // one of the catch blocks handles navigation instead.
                await onboardingCommandService.SetOnboardingModeAsync(onboardingWizard.StateService.SelectedDevice, appStateService.OnboardingMode).ConfigureAwait(true);

                var result = onboardingWizard.Device.ConnectDevice();
                await NavigationService.NavigateAsync(result).ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                // This handler precedes the general one, so a forbidden response skips the
                // disconnect and device-search fallback.
                await NavigationService.NavigateAsync("UserLoggedOutPage", null).ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Unable to connect or send command to selected device!");

                await userInteractionService.DisplayAndHandleConnectionErrorAsync(null).ConfigureAwait(true);

                // Runs only after the error prompt completes, disconnecting the device and
                // navigating back to device search.
                await OnBackAsync().ConfigureAwait(true);
            }
            finally
            {
                // Runs after every outcome, including the fallback navigation, so Next is
                // re-enabled even after an error.
                IsBusy = false;
            }
        }
    }
}
