/*
 * Asks the signed-in user whether to share telemetry and saves the answer on their user record.
 * Arriving on the page fetches the current user into the user field. Both commands later read that
 * field's UserId, so a choice can only be saved for a user who was loaded. Each command passes one
 * TelemetryConsentEnum value to SetTelemetryAndNavigateAsync, which sends the update and then
 * moves to the welcome page. A ForbiddenException leads to UserLoggedOutPage; any other failure is
 * logged, shown as a connection error and followed by sign-out.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;

using callerio.biOnyx.Shared.Models.DTO.User;

using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Core.Services.User;

namespace callerio.biOnyx.Mobile.Views.TelemetryConsent
{
    public class TelemetryConsentPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IAuthenticationService authenticationService;
        private readonly IUserInteractionService userInteractionService;

        private readonly ILogger<TelemetryConsentPageViewModel> logger;

        /// <summary>
        /// Set only after GetCurrentUserAsync returns in HandleOnNavigatedToAsync, and null before
        /// that.
        /// </summary>
        private UserDTO user;

        /// <summary>
        /// Read from the provider on each use, so every call goes to whichever client the provider
        /// exposes at that moment.
        /// </summary>
        private IUserServiceClient UserClient
            => userClientProvider.ServiceClient;

        public ICommand NoShareCommand { get; set; }
        public ICommand ShareCommand { get; set; }

        public TelemetryConsentPageViewModel(
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IAuthenticationService authenticationService,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<TelemetryConsentPageViewModel> logger)
        : base(baseServices)
        {
            this.userClientProvider     = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.authenticationService  = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger                 = logger ?? throw new ArgumentNullException(nameof(logger));

            NoShareCommand = this.CreateCommand(OnNoShareCommandAsync);
            ShareCommand = this.CreateCommand(OnShareCommandAsync);
        }

        /// <summary>
        /// The base navigation handling runs before the user load starts.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // ConfigureAwait(true) resumes on the captured context, so the dialogs and navigation
            // that follow run there.
            await HandleOnNavigatedToAsync()
                .ConfigureAwait(true);
        }

        internal async Task HandleOnNavigatedToAsync()
        {
            try
            {
                var user = await UserClient
                    .GetCurrentUserAsync(refresh: false)
                    .ConfigureAwait(true);

                // The field is assigned only after the call succeeds, so a failed call leaves its
                // earlier value unchanged.
                this.user = user;
            }
            catch (ForbiddenException)
            {
                // This path has no leading slash, so the logged-out page is pushed onto the
                // current navigation stack.
                await NavigationService
                    .NavigateAsync("UserLoggedOutPage")
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Couldn't load user!");

                // The steps run in this order: show the error, sign out, then reset to the welcome
                // page.
                await userInteractionService
                    .DisplayAndHandleConnectionErrorAsync(null)
                    .ConfigureAwait(true);

                await authenticationService
                    .SignOutAsync()
                    .ConfigureAwait(true);

                // The leading slash makes this an absolute Prism navigation, which replaces the
                // whole stack with the welcome page.
                await NavigationService
                    .NavigateAsync("/UserWelcomePage")
                    .ConfigureAwait(true);
            }
        }

        private async Task OnShareCommandAsync()
        {
            await SetTelemetryAndNavigateAsync(TelemetryConsentEnum.Given)
                .ConfigureAwait(true);
        }

        private async Task OnNoShareCommandAsync()
        {
            await SetTelemetryAndNavigateAsync(TelemetryConsentEnum.Refused)
                .ConfigureAwait(true);
        }

        private async Task SetTelemetryAndNavigateAsync(TelemetryConsentEnum decision)
        {
            // Only TelemetryConsent is filled in. ShareCommand sends Given and NoShareCommand
            // sends Refused.
            var updateUserDTO = new CreateOrUpdateUserDTO
            {
                TelemetryConsent = decision,
            };

            try
            {
                // The user id comes from the user loaded when the page was navigated to.
                await UserClient
                    .UpdateAdminUserAsync(user.UserId, updateUserDTO)
                    .ConfigureAwait(true);

                logger.LogInformation($"TelemetryStatus {decision} saved for user {user.UserId}");
            }
            catch (ForbiddenException)
            {
                await NavigationService
                    .NavigateAsync("UserLoggedOutPage")
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Couldn't save TelemetryStatus {decision} for user {user.UserId}");

                await userInteractionService
                    .DisplayAndHandleConnectionErrorAsync(null)
                    .ConfigureAwait(true);

                // The user is signed out after a failed save, before the navigation below.
                await authenticationService
                    .SignOutAsync()
                    .ConfigureAwait(true);
            }

            // This runs after the try block whatever its outcome, including after either catch
            // branch, so every path here ends with an absolute navigation to the welcome page.
            await NavigationService
                .NavigateAsync("/UserWelcomePage")
                .ConfigureAwait(true);
        }
    }
}
