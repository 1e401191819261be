/*
 * Backs an onboarding page whose continue command asks the wizard's device step to connect, then
 * navigates to whatever target that step returns.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ActivateActorCommissioningMode
{
    public class ActivateActorCommissioningModePageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;

        public ICommand ContinueCommand { get; private set; }

        public ActivateActorCommissioningModePageViewModel(IBaseServices baseServices, IOnboardingWizard onboardingWizard, ILogger<ActivateActorCommissioningModePageViewModel> logger) : base(baseServices)
        {
            // A missing wizard fails at construction rather than later when the command runs.
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));

            ContinueCommand = this.CreateCommand(OnContinueAsync, null);
        }

        private async Task OnContinueAsync()
        {
            // The wizard decides where to go next; this page only forwards the result.
            var navigationResult = onboardingWizard.Device.ConnectDevice();
            // ConfigureAwait(true) resumes on the captured context, normally the UI thread.
            await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }
    }
}
