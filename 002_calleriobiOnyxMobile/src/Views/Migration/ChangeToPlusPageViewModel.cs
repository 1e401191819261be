/*
 * Backs a page that offers two ways out of the change-to-plus step: cancelling or resetting the
 * device. Both commands first record ChangeToPlusFailed as the onboarding mode in the shared app
 * state, and only then navigate away. Cancel also signs the user out and restores the current
 * system id before it goes to the dashboard.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;


namespace callerio.biOnyx.Mobile.Views.Migration
{
    public class ChangeToPlusPageViewModel : PageViewModel
    {
        private readonly IAppStateService                appStateService;
        private readonly IAuthenticationService          authenticationService;
        public           ICommand                        CancelCommand { get; set; }
        public           ICommand                        ResetDeviceCommand { get; set; }

        public ChangeToPlusPageViewModel(IAppStateService appStateService, IAuthenticationService authenticationService, IBaseServices baseServices) : base(baseServices)
        {
            this.appStateService = appStateService        ?? throw new ArgumentNullException(nameof(appStateService));
            this.authenticationService  = authenticationService;

            CancelCommand = this.CreateCommand(OnCancelCommandAsync);
            ResetDeviceCommand = this.CreateCommand(OnResetDeviceCommandAsync);
        }

        private async Task OnCancelCommandAsync()
        {
            appStateService.OnboardingMode = SetOnboardingMode.OnboardingMode.ChangeToPlusFailed;
     
            // ConfigureAwait(true) resumes on the captured context, so the state writes and the
            // navigation below run there after sign-out finishes.
            await this.authenticationService.SignOutAsync().ConfigureAwait(true);
            // The system id is switched back to MigrateSystemId only after sign-out completes, and
            // before the dashboard loads.
            appStateService.CurrentSystemId = appStateService.MigrateSystemId;
            await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
        }

        private async Task OnResetDeviceCommandAsync()
        {
            // The mode is recorded before navigating, so it stays set even if navigation throws.
            appStateService.OnboardingMode = SetOnboardingMode.OnboardingMode.ChangeToPlusFailed;

            await NavigationService.NavigateAsync("ResetDevicePage").ConfigureAwait(true);
        }
    }
}
