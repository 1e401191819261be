/*
 * Offers a single continue action that sends the user to the change-to-plus page when the app
 * state marks a migration, and otherwise to whatever step the onboarding wizard returns.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Constants;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Views.Onboarding.WifiNetworkRequired
{
    public class WifiNetworkRequiredPageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IAppStateService appStateService;

        public ICommand ContinueCommand { get; set; }

        public WifiNetworkRequiredPageViewModel(IBaseServices baseServices,
            IAppStateService appStateService,
            IOnboardingWizard onboardingWizard) : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.appStateService = appStateService;

            // The continue command runs ContinueAsync, so the route is chosen only when the user
            // continues, not at construction.
            this.ContinueCommand = this.CreateCommand(this.ContinueAsync);
        }

        private async Task ContinueAsync()
        {
            // Migrate is read at each run, so its current value decides the route and the wizard
            // is then not consulted.
            if (this.appStateService.Migrate)
            {
                // The cast of null picks the overload that takes navigation parameters.
                await NavigationService.NavigateAsync("ChangeToPlusPage", (INavigationParameters)null).ConfigureAwait(true);
            }
            else
            {
                // The wizard's return value, not this view model, decides where onboarding goes
                // next.
                var wizardStep = onboardingWizard.WifiNetworkRequiredRead();
                await NavigationService.NavigateAsync(wizardStep).ConfigureAwait(true);
            }
        }
    }
}
