/*
 * View model for a component offered when the cloud is unreachable, exposing commands to resume or
 * to log out. Resume succeeds only if the device is online and a cached sign-in returns Success;
 * it then opens the welcome page. Logout signs out and opens the same page, marking the user as
 * logged out. Both commands are built in the constructor from the private async methods, and both
 * navigate with IgnoreNoCloudConnection set to true.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Core.Localization;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Views.Error.NoCloudConnection;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    public class NoCloudConnectedComponentViewModel : BaseControlViewModel, ICommandExecutionContext
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<NoCloudConnectionPageViewModel> logger;

        private readonly IRuntimePlatform runtimePlatform;

        private bool isUserLoggedIn;

        public ICommand LogoutCommand { get; set; }
        public ICommand RetryCommand { get; set; }
        public ICommand ResumeCommand { get; set; }
        /// <summary>
        /// Reads and writes the isUserLoggedIn field through the base class's SetProperty.
        /// </summary>
        public bool IsUserLoggedInAndConnectedToInternet
        {
            get => isUserLoggedIn;
            set => SetProperty(ref isUserLoggedIn, value);
        }
        public NoCloudConnectedComponentViewModel(IAuthenticationService authenticationService,
            IUserInteractionService userInteractionService,
        IRuntimePlatform runtimePlatform, ILogger<NoCloudConnectionPageViewModel> logger)
        {
            // Each dependency is required; a null argument throws at construction.
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));

            // CreateCommand wraps each async method so the bound view can run it.
            this.LogoutCommand = this.CreateCommand(LogoutAsync);
            this.ResumeCommand = this.CreateCommand(GoWelcomeAsync);

        }



        /// <summary>
        /// With no internet, no sign-in is tried and nothing happens. When online, any result other
        /// than Success also leaves the user on the current page with no message.
        /// </summary>
        private async Task GoWelcomeAsync()
        {
            var successfullSigned = this.runtimePlatform.IsConnectedToInternet();
            if (successfullSigned)
            {
                // ConfigureAwait(true) resumes on the captured context, so the navigation below
                // runs there too.
                var result = await this.authenticationService.TrySignInFromCacheAsync().ConfigureAwait(true);
                successfullSigned = result == AuthenticationResultEnum.Success;
            }

            if (successfullSigned)
            {
                // nameof makes the key the constant's member name, not its value.
                var pageNavParameters = new NavigationParameters()
                {
                    { nameof(NavigationConstants.Parameters.IgnoreNoCloudConnection), true }
                };

                // The leading slash makes this an absolute Prism navigation, replacing the
                // navigation stack rather than pushing onto it.
                await this.NavigationService.NavigateAsync($"/{nameof(Mobile.Views.UserWelcome.UserWelcomePage)}", pageNavParameters).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Unlike resume, logout does not check connectivity first.
        /// </summary>
        private async Task LogoutAsync()
        {
            try
            {
                await this.authenticationService.SignOutAsync().ConfigureAwait(true);

                var pageNavParameters = new NavigationParameters()
                {
                    { nameof(NavigationConstants.Parameters.IgnoreNoCloudConnection), true },
                    { nameof(NavigationConstants.Parameters.LoggedOut), true }
                };

                await this.NavigationService.NavigateAsync($"/{nameof(Mobile.Views.UserWelcome.UserWelcomePage)}", pageNavParameters).ConfigureAwait(true);
            }
            catch (Exception exc)
            {
                // An exception from either signing out or navigating is logged, then shown to the
                // user with translated text.
                this.logger.LogError(exc, "Failed to Log Out");
                await this.userInteractionService.DisplayErrorAsync(Translations.LogOutErrorTitle, Translations.LogOutErrorMessage, exc).ConfigureAwait(true);
            }
        }
    }
}
