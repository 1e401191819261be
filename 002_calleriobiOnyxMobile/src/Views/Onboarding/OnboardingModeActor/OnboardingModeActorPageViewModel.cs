/*
 * Backs the mode-actor onboarding step with two commands that leave routing to the onboarding
 * device wizard. Back leads to the device search, as on the actor page. Continue asks the wizard
 * to connect the device. Each command awaits the inherited navigation service with the wizard's
 * result and resumes on the captured context.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Views.Onboarding.OnboardingModeActor
{
    public class OnboardingModeActorPageViewModel : PageViewModel
    {
        private readonly IOnboardingDeviceWizard onboardingWizard;

        public ICommand ContinueCommand { get; set; }

        public ICommand BackCommand { get; set; }

        public OnboardingModeActorPageViewModel(
            IOnboardingDeviceWizard onboardingWizard,
            IBaseServices baseServices,
            ILogger<OnboardingModeActorPageViewModel> logger)
            : base(baseServices)
        {
            // Rejects a null wizard at construction, so both commands can use it without further
            // null checks.
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));

            this.ContinueCommand = this.CreateCommand(this.OnContinueCommandAsync);
            this.BackCommand = this.CreateCommand(this.OnBackCommandAsync);
        }

        private async Task OnBackCommandAsync()
        {
            var navigationResult = this.onboardingWizard.SearchDevices();
            await this.NavigationService.NavigateAsync(navigationResult)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Unlike Continue on the actor page, this step moves on to connecting the device rather
        /// than confirming an actor connection.
        /// </summary>
        private async Task OnContinueCommandAsync()
        {
            var navigationResult = this.onboardingWizard.ConnectDevice();
            await this.NavigationService.NavigateAsync(navigationResult)
                .ConfigureAwait(true);
        }
    }
}
