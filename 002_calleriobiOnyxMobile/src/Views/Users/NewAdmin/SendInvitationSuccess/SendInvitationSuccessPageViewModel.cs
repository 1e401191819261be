/*
 * Shows an invitation that a new admin has received, in one of two modes, for the add-admin
 * wizard. Initialize reads the code, email and optional invitation id from the navigation
 * parameters. When the id is present, the page offers to share the code again or to revoke the
 * invitation. Otherwise it offers to share the code or to finish the wizard. The button texts and
 * commands are plain properties, so Initialize raises their change notifications itself. Revoking
 * asks for confirmation, cancels the invitation through the service client, clears the user
 * overview cache, triggers a server update for the current user and returns to the user overview.
 * Failures lead to the logged-out page or to an error dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Invitation;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.SendInvitationSuccess
{
    public class SendInvitationSuccessPageViewModel : PageViewModel, IInitialize
    {
        private IServiceClientProvider<IUserServiceClient> userClientProvider;
        private IServiceClientProvider<IInvitationServiceClient> invitationClientProvider;

        private readonly INewAdminWizard adminWizard;
        private readonly IInvitationService invitationService;
        private readonly IUserInteractionService userInteractionService;

        private string invitationCode;
        private string toEmail;
        private string invitationCodeSentText;

        /// <summary>
        /// Resolved through the provider on every access, not stored; the same holds for
        /// InvitationClient.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;
        private IInvitationServiceClient InvitationClient => invitationClientProvider.ServiceClient;

        public string InvitationCode
        {
            get => invitationCode;
            set => SetProperty(ref invitationCode, value);
        }

        public string ToEmail
        {
            get => toEmail;
            set => SetProperty(ref toEmail, value);
        }

        public string InvitationCodeSentText
        {
            get => invitationCodeSentText;
            set => SetProperty(ref invitationCodeSentText, value);
        }

        /// <summary>
        /// Guid.Empty means there is nothing to revoke; in that case a confirmed revoke does
        /// nothing.
        /// </summary>
        public Guid InvitationId { get; set; }

        /// <summary>
        /// These setters do not raise notifications, so Initialize raises them by hand after
        /// assigning all five.
        /// </summary>
        public string TitleText { get; set; }
        public string PrimaryButtonText { get; set; }
        public string SecondaryButtonText { get; set; }
        public ICommand PrimaryCommand { get; set; }
        public ICommand SecondaryCommand { get; set; }
        /// <summary>
        /// Expression-bodied, so a new command object is created on each read.
        /// </summary>
        public ICommand ExitCommand => this.CreateCommand(OnExitAsync);

        public SendInvitationSuccessPageViewModel(IInvitationService invitationService,
            INewAdminWizard adminWizard,
            IBaseServices baseServices,
            IUserInteractionService userInteractionService,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IServiceClientProvider<IInvitationServiceClient> invitationClientProvider,
            ILogger<SendInvitationSuccessPageViewModel> logger)
            : base(baseServices)
        {
            this.adminWizard = adminWizard ?? throw new ArgumentNullException(nameof(adminWizard));
            this.invitationService = invitationService ?? throw new ArgumentNullException(nameof(invitationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.invitationClientProvider = invitationClientProvider ?? throw new ArgumentNullException(nameof(invitationClientProvider));
        }

        public void Initialize(INavigationParameters parameters)
        {
            // The results are ignored; a missing key leaves the local as null, and that flows into
            // InvitationCode and ToEmail.
            _ = parameters.TryGetValue("invitationCode", out string invitationCode);
            _ = parameters.TryGetValue("toEmail", out string email);

            // just display invitation code view
            if (parameters.TryGetValue("invitationId", out Guid invitationId))
            {
                // Only the presence of the key chooses this mode; an empty Guid still selects it
                // but is not stored, so revoke later does nothing.
                if (invitationId != Guid.Empty)
                    InvitationId = invitationId;

                TitleText = Translations.ShareInvitationCode;
                SecondaryButtonText = Translations.CancelInvitation;
                PrimaryButtonText = Translations.ShareInvitationLinkAgain;

                SecondaryCommand = this.CreateCommand(OnRevokeInvitationAsync);
                PrimaryCommand = this.CreateCommand(OnShareInvitationCodeAsync);
            }
            // display invitation code view and assign invitation code
            else
            {
                TitleText = Translations.ShareInvitationLink;
                SecondaryButtonText = Translations.ShareInvitationCode;
                PrimaryButtonText = Translations.Done;

                SecondaryCommand = this.CreateCommand(OnShareInvitationCodeAsync);
                PrimaryCommand = this.CreateCommand(OnDoneAsync);
            }

            // Needed because the properties above are auto-properties; without these calls the
            // bound view would keep its old texts and commands.
            RaisePropertyChanged(nameof(TitleText));
            RaisePropertyChanged(nameof(SecondaryButtonText));
            RaisePropertyChanged(nameof(PrimaryButtonText));
            RaisePropertyChanged(nameof(SecondaryCommand));
            RaisePropertyChanged(nameof(PrimaryCommand));

            InvitationCode = invitationCode;
            ToEmail = email;
            InvitationCodeSentText = string.Format(Translations.InvitationCodeSentText, ToEmail);
        }

        private async Task OnExitAsync()
        {
            // The wizard decides where to go; exiting differs from the finish path in OnDoneAsync
            // only by the wizard call it makes.
            WizardNavigationResult result = adminWizard.ExitAddAdmin();
            await NavigationService.NavigateAsync(result)
                                .ConfigureAwait(true);
        }

        private async Task OnRevokeInvitationAsync()
        {
            // Only a true result from the dialog starts the revoke; any other answer returns
            // without doing anything.
            if (await userInteractionService.DisplayDialogAsync(Translations.InvitationNotAcceptedInfoTitle,
                                                                Translations.InvitationNotAcceptedInfoMessage,
                                                                Translations.CancelInvitation,
                                                                Translations.Cancel)
                                            .ConfigureAwait(true))
            {
                try
                {
                    // With no id, a confirmed revoke sends no request and does not navigate.
                    if (InvitationId != Guid.Empty)
                    {
                        // revoke the invitation and invalidate cache
                        await InvitationClient.CancelInvitationAsync(InvitationId)
                                              .ConfigureAwait(true);
                        // The cache is cleared so the overview does not keep showing the revoked
                        // invitation.
                        UserClient.InvalidateOverviewCache();

                        // trigger server update to match the keyid counts again
                        CreateOrUpdateUserDTO updateUser = new();
                        UserDTO currentUser = await UserClient.GetCurrentUserAsync(false)
                                                              .ConfigureAwait(true);

                        // The steps run in order: cancel, clear the cache, load the user, update,
                        // navigate. An exception skips the remaining steps and goes to the catch
                        // blocks.
                        await UserClient.UpdateAdminUserAsync(currentUser.UserId, updateUser)
                                        .ConfigureAwait(true);

                        // The leading slash makes this an absolute Prism navigation, so the
                        // dashboard replaces the current stack with the user overview tab
                        // selected.
                        await NavigationService
                            .NavigateAsync("/DashboardMainPage?selectedTab=UserOverviewPage")
                            .ConfigureAwait(true);
                    }
                }
                catch (ForbiddenException err)
                {
                    // A forbidden response shows no error dialog; it only navigates to the
                    // logged-out page.
                    await NavigationService.NavigateAsync("UserLoggedOutPage")
                                           .ConfigureAwait(true);
                    return;
                }
                catch (Exception dataException)
                {
                    // After any other failure, the error is shown and the page still returns to
                    // the user overview. This can happen after the invitation was already
                    // cancelled.
                    await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle,
                                                                   Translations.DataAccessErrorMessage,
                                                                   dataException)
                                                .ConfigureAwait(true);
                    await NavigationService
                        .NavigateAsync("/DashboardMainPage?selectedTab=UserOverviewPage")
                        .ConfigureAwait(true);
                }
            }
        }

        private async Task OnShareInvitationCodeAsync()
        {
            // The code and email are passed as Initialize set them; this command is wired as the
            // primary button in one mode and the secondary button in the other.
            await invitationService.ShareInvitationAsync(InvitationCode, ToEmail, true)
                                   .ConfigureAwait(true);
        }

        private async Task OnDoneAsync()
        {
            // Ends the wizard through its finish path rather than the exit path, and navigates to
            // the result it returns.
            WizardNavigationResult result = adminWizard.FinishedAddAdmin();
            await NavigationService.NavigateAsync(result)
                                .ConfigureAwait(true);
        }
    }
}
