/*
 * A settings view model that loads the current user when the page initializes, shows their
 * telemetry consent as a bool, and saves a flipped toggle through the user service client.
 * InitializeAsync must run before the toggle command does anything, because saving reads the
 * stored user and is gated by a ready flag that Destroy clears again. When saving, a forbidden
 * response navigates to the logged-out page, while any other failure shows a connection error and
 * then signs the user out.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;
using Xamarin.Forms;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Views.Settings.TelemetryConsent
{
    public class AdjustTelemetryConsentPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IAuthenticationService authenticationService;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<AdjustTelemetryConsentPageViewModel> logger;

        private UserDTO user;
        /// <summary>
        /// While false, toggle events are dropped, so no save can run before the user has been
        /// loaded or after the page is destroyed.
        /// </summary>
        private bool IsCommandReady = false;

        private bool hasTelemetryConsent;
        public bool HasTelemetryConsent
        {
            get => hasTelemetryConsent;
            set => SetProperty(ref hasTelemetryConsent, value);
        }

        /// <summary>
        /// Read from the provider on each access rather than kept in a field.
        /// </summary>
        private IUserServiceClient UserClient => this.userClientProvider.ServiceClient;

        public AdjustTelemetryConsentPageViewModel(IServiceClientProvider<IUserServiceClient> userClientProvider, IAuthenticationService authenticationService, IUserInteractionService userInteractionService, IBaseServices baseServices, ILogger<AdjustTelemetryConsentPageViewModel> logger)
            : base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// A new command is built on every read of this property.
        /// </summary>
        public ICommand ChangeTelemetryCommand => this.CreateCommand<ToggledEventArgs>(this.OnChangeTelemetryAsync);

        private async Task OnChangeTelemetryAsync(ToggledEventArgs value)
        {
            if (!IsCommandReady) { return; }

            // The switch's new state maps straight to a consent value, e.g. turning it off sends
            // No.
            await SetTelemetryAndNavigateAsync(value.Value ? TelemetryConsentEnum.Yes : TelemetryConsentEnum.No).ConfigureAwait(true);
        }

        private async Task SetTelemetryAndNavigateAsync(TelemetryConsentEnum decision)
        {
            // The update carries only TelemetryConsent.
            var updateUser = new CreateOrUpdateUserDTO
            {
                TelemetryConsent = decision
            };

            try
            {
                await this.UserClient.UpdateAdminUserAsync(this.user.UserId, updateUser).ConfigureAwait(true);
                // Runs only after a successful update, so later reads of the current user fetch
                // the new consent.
                UserClient.InvalidateCurrentUserCache();
                this.logger.LogInformation($"TelemetryStatus {decision} saved for user {this.user.UserId}");
            }
            catch (ForbiddenException)
            {
                await this.NavigationService.NavigateAsync(nameof(Views.SystemChoice.SystemForbidden.UserLoggedOutPage)).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // The connection error is shown before sign-out, so the user sees it first.
                this.logger.LogError($"Couldn't save TelemetryStatus {decision} for user {this.user.UserId}", e);
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync().ConfigureAwait(true);
                await this.authenticationService.SignOutAsync().ConfigureAwait(true);
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Cleared after base teardown so a late toggle event no longer saves.
            this.IsCommandReady = false;
        }

        #region IInitializeAsync Implementation

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            this.user = await this.UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
            // Any consent value other than Yes shows as off.
            this.HasTelemetryConsent = this.user.TelemetryConsent == TelemetryConsentEnum.Yes;
            // Set last, once the user is loaded and the switch state has been applied.
            this.IsCommandReady = true;
        }

        #endregion
    }
}
