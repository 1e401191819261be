/*
 * Drives the screen where a user invites an electrician by email. The send command is enabled only
 * when the entered address passes the email validator. Sending first asks the invitation service
 * whether an invitation already exists for that address and the current system. If none exists, it
 * builds a partner invitation with default permissions, a seven-day window and the UI language,
 * sends it and moves to the success page. IsBusy is set for the whole attempt and cleared on every
 * exit path; a forbidden response leads to the logged-out page, and other failures are logged and
 * shown through the user interaction service.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Invitation;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.InviteElectrician
{
    /// <summary>
    /// Invite Electrician Page Viewmodel
    /// </summary>
    public class InviteElectricianPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IInvitationServiceClient> invitationService;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<InviteElectricianPageViewModel> logger;
        private readonly IAppStateService appState;
        /// <summary>
        /// Backing field for ElectricianMailAddress; it starts null, which CanSendInvitation treats
        /// as not sendable.
        /// </summary>
        private string electricianMailAdress;

        /// <summary>
        /// Invitation service client
        /// </summary>
        private IInvitationServiceClient InvitationServiceClient => invitationService.ServiceClient;

        /// <summary>
        /// Electrician mail address
        /// </summary>
        public string ElectricianMailAddress
        {
            get => electricianMailAdress;
            // SetProperty raises the change notification that the ObservesProperty hook on
            // SendInvitationLinkCommand listens for, so edits to the address re-run
            // CanSendInvitation.
            set => SetProperty(ref electricianMailAdress, value);
        }

        /// <summary>
        /// Command for sending the electrician invitation link
        /// </summary>
        public ICommand SendInvitationLinkCommand { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="invitationService">Invitation service client</param>
        /// <param name="userInteractionService">User interaction service</param>
        /// <param name="appStateService">App state service</param>
        /// <param name="baseServices">Base services</param>
        /// <param name="logger">Logger</param>
        public InviteElectricianPageViewModel(
            IServiceClientProvider<IInvitationServiceClient> invitationService,
            IUserInteractionService userInteractionService,
            IAppStateService appStateService,
            IBaseServices baseServices,
            ILogger<InviteElectricianPageViewModel> logger) : base(baseServices)
        {
            this.invitationService = invitationService ?? throw new ArgumentNullException(nameof(invitationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // The send action can run only while CanSendInvitation returns true, and
            // ObservesProperty re-queries it whenever ElectricianMailAddress changes, so an empty
            // field keeps the command disabled until a valid address is entered.
            SendInvitationLinkCommand = this.CreateCommand(SendInvitationLinkAsync, CanSendInvitation)
                .ObservesProperty(() => ElectricianMailAddress);
        }

        /// <summary>
        /// Is it able to invite an electrician
        /// </summary>
        /// <returns><c>true</c> if email is available and email is valid, <c>false</c> otherwise.</returns>
        private bool CanSendInvitation()
        {
            // The null check runs first, so the validator is never called with null; empty or
            // malformed strings are left to EmailAddressValidator to judge.
            return ElectricianMailAddress != null && EmailAddressValidator.IsValid(ElectricianMailAddress);
        }

        /// <summary>
        /// Send electrician invitation link.
        /// </summary>
        private async Task SendInvitationLinkAsync()
        {
            IsBusy = true;

            try
            {
                // CurrentSystemId.Value throws when no system is set, and that exception lands in
                // the general catch below. ConfigureAwait(true) resumes on the captured UI
                // context, so the later property changes and navigation happen there.
                var invitationAlreadyExists = await InvitationServiceClient.CheckInvitationForEmailExistsAsync(ElectricianMailAddress, appState.CurrentSystemId.Value)
                    .ConfigureAwait(true);

                if (invitationAlreadyExists)
                {
                    // Busy state is cleared before the dialog is awaited, so it is not held while
                    // the user reads the error; returning here means nothing is sent.
                    IsBusy = false;
                    await userInteractionService.DisplayErrorAsync(Translations.InvitationAlreadyExistsTitle, Translations.InvitationAlreadyExistsMessage)
                        .ConfigureAwait(true);
                    return;
                }

                var permissions = DefaultPermissionConstants.DefaultCallerioPartnerPermissions;
                // Both timestamps are cut to midnight UTC, so the window is exactly seven days
                // whatever the send time. For example, a send at 15:30 UTC gets a start of 00:00
                // UTC that day and an end of 00:00 UTC seven days later.
                var inviteDto = new InviteUserDTO
                {
                    InvitedEmail = ElectricianMailAddress,
                    InvitedUserRole = Shared.Models.DTO.User.UserRole.Partner,
                    InvitedSystemId = appState.CurrentSystemId.Value,
                    Permissions = permissions.ToList(),
                    StartTimestampUtc = DateTime.UtcNow.Date,
                    EndTimestampUtc = DateTime.UtcNow.Date.AddDays(7),
                    TwoLetterIsoLangCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                };

                // Navigation happens only after SendInvitationAsync completes without throwing. If
                // either call fails, control jumps to a catch, and IsBusy is cleared there
                // instead.
                await InvitationServiceClient.SendInvitationAsync(inviteDto).ConfigureAwait(true);
                await NavigationService.NavigateAsync("InviteElectricianSuccessPage").ConfigureAwait(true);
                IsBusy = false;
            }
            catch (ForbiddenException)
            {
                // This handler sits ahead of the general one, so a forbidden response sends the
                // user to the logged-out page instead of an error dialog, and nothing is logged.
                IsBusy = false;
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                // Only the message text is logged, not the stack trace, and the exception itself
                // is then handed to the user interaction service for display.
                logger.LogError(ex.Message);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }
    }
}
