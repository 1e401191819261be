/*
 * Backs the page shown after an invitation is sent. Its single command signs the current user out
 * through the authentication service and then resets navigation to the welcome page. A failure in
 * either step is logged by message and passed to the user interaction service, and navigation is
 * skipped when sign-out throws.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Views.Onboarding.InviteElectrician
{
    /// <summary>
    /// Invite Electrician Success Page Viewmodel
    /// </summary>
    public class InviteElectricianSuccessPageViewModel : PageViewModel
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<InviteElectricianSuccessPageViewModel> logger;

        /// <summary>
        /// Command for finishing the electrician invitation
        /// </summary>
        public ICommand FinishElectricianInvitationCommand { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="authenticationService">Authentication service</param>
        /// <param name="userInteractionService">User interaction service</param>
        /// <param name="baseServices">Base services</param>
        /// <param name="logger">Logger</param>
        public InviteElectricianSuccessPageViewModel(
            IAuthenticationService authenticationService,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<InviteElectricianSuccessPageViewModel> logger) : base(baseServices)
        {
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // No can-execute predicate is passed here, unlike the invite page's command; the
            // handler catches every exception itself, so failures do not escape the command.
            FinishElectricianInvitationCommand = this.CreateCommand(FinishElectricianInvitationAsync);
        }

        /// <summary>
        /// Finish Electrician Invitation
        /// </summary>
        private async Task FinishElectricianInvitationAsync()
        {
            try
            {
                // Sign-out is awaited before navigating, so the welcome page is reached only after
                // the session has ended; if sign-out throws, the navigation below never runs.
                await authenticationService.SignOutAsync().ConfigureAwait(true);
                // The leading slash makes this an absolute Prism navigation, which replaces the
                // whole navigation stack, so the invitation pages are not left to go back to.
                await NavigationService.NavigateAsync("/UserWelcomePage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Only the message is logged. This method sets no busy state, so unlike the invite
                // page's handler nothing needs clearing before the error is shown.
                logger.LogError(ex.Message);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }
    }
}
