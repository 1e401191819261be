/*
 * Drives the actor onboarding step. Each command asks the onboarding device wizard for a
 * navigation result and passes it to the inherited navigation service. Back returns the flow to
 * the device search. Continue reports that the user confirmed the actor connection. The wizard
 * decides where each choice leads, so this view model holds no state beyond that dependency.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Views.Onboarding.OnboardingActor
{
    public class OnboardingActorPageViewModel : PageViewModel
    {
        private readonly IOnboardingDeviceWizard onboardingWizard;

        public ICommand BackCommand { get; }

        public ICommand ContinueCommand { get; }

        public OnboardingActorPageViewModel(
            IOnboardingDeviceWizard onboardingWizard,
            IBaseServices baseServices, 
            ILogger<OnboardingActorPageViewModel> logger) 
            : base(baseServices)
        {
            // Rejects a null wizard at construction, so both commands can call it without further
            // null checks.
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            
            this.BackCommand = this.CreateCommand(this.OnBackAsync);
            this.ContinueCommand = this.CreateCommand(this.OnContinueAsync);
        }

        private async Task OnBackAsync()
        {
            var navigationResult = this.onboardingWizard.SearchDevices();
            await this.NavigationService.NavigateAsync(navigationResult)
                .ConfigureAwait(true);
        }

        private async Task OnContinueAsync()
        {
            var navigationResult = this.onboardingWizard.ActOnUserConfirmedActorConnection();
            await this.NavigationService.NavigateAsync(navigationResult)
                .ConfigureAwait(true);
        }
    }
}
