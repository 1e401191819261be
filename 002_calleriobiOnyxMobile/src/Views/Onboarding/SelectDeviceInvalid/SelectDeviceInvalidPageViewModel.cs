/*
 * Backs an onboarding page that offers three actions, each exposed as a command built by
 * CreateCommand. Searching for another device asks the wizard's device step for a choose-device
 * navigation target. Sign-up and back both ask the wizard to exit onboarding. In every case the
 * wizard only supplies a navigation result, and the inherited NavigationService then carries out
 * the navigation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Prism.Commands;

using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Constants;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SelectDeviceInvalid
{
    public class SelectDeviceInvalidPageViewModel : PageViewModel
    {
        #region Fields

        private readonly IOnboardingWizard onboardingWizard;

        #endregion

        #region Properties

        public ICommand SearchOtherDeviceCommand { get; }
        public ICommand SignUpCommand { get; }
        public ICommand BackCommand { get; }

        #endregion

        #region Constructors

        public SelectDeviceInvalidPageViewModel(IOnboardingWizard onboardingWizard, IBaseServices baseServices, ILogger<SelectDeviceInvalidPageViewModel> logger)
            : base(baseServices)
        {
            // A null wizard fails at construction, so the commands never run without one.
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            
            SignUpCommand = this.CreateCommand(NavigateUserWelcomePageAsync);
            // Back runs the same handler as sign-up, so both leave onboarding the same way.
            BackCommand = this.CreateCommand(NavigateUserWelcomePageAsync);
            SearchOtherDeviceCommand = this.CreateCommand(SearchOtherDeviceAsync);
        }

        #endregion

        #region Private Methods

        private async Task SearchOtherDeviceAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, so the navigation below
            // continues where the command was invoked.
            var navigationResult = await onboardingWizard.Device.GoToChooseDeviceAsync().ConfigureAwait(true);
            await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }

        private async Task NavigateUserWelcomePageAsync()
        {
            var navigationResult = await onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
            await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }
        #endregion
    }
}
