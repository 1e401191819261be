/*
 * Backs a page offering three choices when an account is needed: sign up and log in both reset
 * navigation to the welcome page with flags naming the flow to start, while cancel returns to
 * device setup. The constructor builds each command to wrap one private async handler, and cancel
 * picks its target from the app state service's found local-mode devices, falling back to the
 * onboarding wizard's device-selection destination.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.AccountRequired
{
    public class AccountRequiredPageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;

        public AccountRequiredPageViewModel(IOnboardingWizard onboardingWizard, IBaseServices baseServices)
            : base(baseServices)
        {
            // The wizard is required because cancel relies on it to compute its destination.
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));

            CancelCommand = this.CreateCommand(async () => await OnCancelAsync().ConfigureAwait(true));
            AlreadyBionyxAccountCommand = this.CreateCommand(async () => await OnAlreadyBionyxAccountAsync().ConfigureAwait(true));
            SignUpCommand = this.CreateCommand(async () => await OnSignUpAsync().ConfigureAwait(true));
        }

        public System.Windows.Input.ICommand SignUpCommand { get; set; }

        public System.Windows.Input.ICommand AlreadyBionyxAccountCommand { get; set; }

        public System.Windows.Input.ICommand CancelCommand { get; set; }


        private async Task OnSignUpAsync()
        {
            // StartComfortMode plus DoSignUp select the sign-up flow, while the login handler
            // sends DoLogin instead. The leading slash makes this an absolute Prism navigation,
            // replacing the stack.
            var navigationParameters = new NavigationParameters()
            {
                { "StartComfortMode", true },
                { "DoSignUp", true }
            };
            await NavigationService.NavigateAsync("/UserWelcomePage", navigationParameters).ConfigureAwait(true);
        }

        private async Task OnCancelAsync()
        {
            // A null list and an empty list are handled alike: either sends the user to wizard
            // device selection.
            if (BaseServices.appStateService.FoundLocalModeDevices != null && BaseServices.appStateService.FoundLocalModeDevices.Any())
            {
                await NavigationService.NavigateAsync("ChangeDeviceConnectionPage").ConfigureAwait(true);
            }
            else
            {
                var wizardDestination = onboardingWizard.Device.GoToDeviceSelection();
                await NavigationService.NavigateAsync(wizardDestination).ConfigureAwait(true);
            }
        }

        private async Task OnAlreadyBionyxAccountAsync()
        {
            var navigationParameters = new NavigationParameters()
            {
                { "StartComfortMode", true },
                { "DoLogin", true }
            };
            await NavigationService.NavigateAsync("/UserWelcomePage", navigationParameters).ConfigureAwait(true);
        }
    }
}
