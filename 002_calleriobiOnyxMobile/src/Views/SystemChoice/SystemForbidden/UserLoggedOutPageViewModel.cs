/*
 * Backs the page shown once the user is logged out. It offers two actions: moving on to system
 * choice, or signing out and starting again at the welcome page. A sign-out failure is reported to
 * the user in a message.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.SystemChoice.SystemForbidden
{
    public class UserLoggedOutPageViewModel : PageViewModel
    {
        #region --- Dependencies ---

        private readonly IAuthenticationService authenticationService;
        private readonly IUserInteractionService userInteractionService;
        #endregion

        public ICommand SystemChoiceCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public UserLoggedOutPageViewModel(
            IBaseServices baseServices,
            IAuthenticationService authenticationService,
            IUserInteractionService userInteractionService) : base(baseServices)
        {

            // The commands are created before the services are stored. This works because their
            // handlers only read the services when a command runs.
            this.SystemChoiceCommand = this.CreateCommand(this.OnSystemChoiceCommandAsync);
            this.CancelCommand = this.CreateCommand(this.OnCancelCommandAsync);
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
        }

        private async Task OnSystemChoiceCommandAsync()
        {
            // A relative target pushes the page onto the current navigation stack, so the user can
            // go back to this page.
            await this.NavigationService.NavigateAsync("SystemChoicePage").ConfigureAwait(true);
        }

        private async Task OnCancelCommandAsync()
        {
            // Sign-out runs before navigation. If it throws, the welcome page is never reached and
            // the user stays here.
            try
            {
                await authenticationService.SignOutAsync().ConfigureAwait(true);
                // The leading slash makes this an absolute navigation that replaces the whole
                // stack, so back cannot return here.
                await this.NavigationService.NavigateAsync("/UserWelcomePage").ConfigureAwait(true);
            }
            catch (Exception logoutError)
            {
                // ConfigureAwait(true) keeps the continuation on the captured context, which the
                // dialog needs to show.
                await userInteractionService.DisplayErrorAsync(Translations.LogOutErrorTitle, Translations.LogOutErrorMessage, logoutError).ConfigureAwait(true);
            }
        }   
    }
}
