/*
 * Offers one command that signs the current user out and then navigates to the welcome page with a
 * LoggedOut flag. If signing out or navigating throws, the exception is shown to the user in an
 * error dialog instead of propagating.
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
using callerio.biOnyx.Mobile.Helper;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Users.DeleteAdminDone
{
    public class DeleteAdminDonePageViewModel : PageViewModel
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IUserInteractionService userInteractionService;

        protected override Color StatusBarColor => (Color)ResourceLocalizer.GetResourceByName("StatusBarLightColor");

        public ICommand LogoutCommand { get; }

        public DeleteAdminDonePageViewModel(
            IBaseServices baseServices,
            IAuthenticationService authenticationService,
            IUserInteractionService userInteractionService)
            : base(baseServices)
        {
            // Null dependencies are rejected at construction, so the logout handler can use both
            // services without checks.
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));

            LogoutCommand = this.CreateCommand(OnLogoutAsync);
        }

        private async Task OnLogoutAsync()
        {
            try
            {
                // Sign-out runs first, so a failed sign-out skips navigation and the user stays on
                // this page. ConfigureAwait(true) keeps the later steps on the UI context.
                await this.authenticationService.SignOutAsync().ConfigureAwait(true);
                var parameters = new NavigationParameters
                                 {
                                     { "LoggedOut", true },
                                 };
                // The leading slash makes Prism navigate absolutely and reset the navigation
                // stack, so back navigation cannot return here.
                await this.NavigationService.NavigateAsync("/UserWelcomePage", parameters).ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                // The exception is caught and shown rather than rethrown, so the command never
                // ends faulted.
                await userInteractionService.DisplayErrorAsync(Translations.LogOutErrorTitle, Translations.LogOutErrorMessage, exception).ConfigureAwait(true);
            }
        }
    }
}
