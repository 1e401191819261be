/*
 * Shows an invitation code for a selected user. On navigation it reads the user id, asks the token
 * manager for an invitation token under a fresh cancellation token, serializes the result into
 * InvitationCode and hides the spinner. The share command hands the code to the invitation service
 * as an image. The exit command cancels any pending creation and navigates to ReconnectPage. The
 * cancellation source is shared by the navigation handler, Cancel and Dispose; Dispose cancels it
 * first, then releases it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.InvitationCode
{
    public sealed class InvitationCodeLMPageViewModel : PageViewModel, IDisposable
    {
        private readonly IInvitationService invitationService;
        private readonly IReconnectService reconnectService;
        private readonly IUserInteractionService userInteractionService;
        /// <summary>
        /// Replaced on each navigation, so Cancel and Dispose act on the source of the latest
        /// request.
        /// </summary>
        private CancellationTokenSource createInvitationCodeCancellationTokenSource;
        private string invitationCode;
        /// <summary>
        /// Starts true so the spinner shows while the code is created; it is cleared only after a
        /// token has been serialized.
        /// </summary>
        private bool spinnerActive = true;
        /// <summary>
        /// Nullable so Dispose can clear it; while set, it is the token of the current source.
        /// </summary>
        private CancellationToken? CreateInvitationCodeCancellationToken { get; set; }
        public string InvitationCode
        {
            get => invitationCode;
            set => this.SetProperty(ref invitationCode, value);
        }

        public bool SpinnerActive
        {
            get => spinnerActive;
            set => this.SetProperty(ref spinnerActive, value);
        }

        public ICommand ShareInvitationCodeCommand { get; set; }
        public ICommand ExitCommand { get; set; }

        private ITokenManager TokenManager { get; }

        public InvitationCodeLMPageViewModel(
            IBaseServices baseServices,
            ITokenManager tokenManager,
            IInvitationService invitationService,
            IReconnectService reconnectService,
            IUserInteractionService userInteractionService)
            : base(baseServices)
        {
            TokenManager = tokenManager ?? throw new ArgumentNullException(nameof(tokenManager));
            this.invitationService = invitationService ?? throw new ArgumentNullException(nameof(invitationService));
            this.reconnectService = reconnectService ?? throw new ArgumentNullException(nameof(reconnectService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));

            ShareInvitationCodeCommand = this.CreateCommand(OnShareInvitationCodeAsync);
            ExitCommand = this.CreateCommand(OnExitAsync);
        }

        /// <summary>
        /// The override must return void, so the work is awaited inside the helper; failures inside
        /// its try block are reported there.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await HandleOnNavigatedToAsync(parameters)
                .ConfigureAwait(true);
        }
        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            // "SelectedUserId" must be present as a Guid; without it nothing is created and an
            // ArgumentException is raised before the try block.
            if (parameters.TryGetValue("SelectedUserId", out Guid userId) == false)
            {
                throw new ArgumentException("SelectedUserId not set");
            }

            try
            {
                // A new source per navigation lets the exit command cancel this particular
                // request.
                createInvitationCodeCancellationTokenSource = new CancellationTokenSource();
                CreateInvitationCodeCancellationToken = createInvitationCodeCancellationTokenSource.Token;
                Token invitationToken = await InviteUserAsync(userId, CreateInvitationCodeCancellationToken.Value)
                                                      .ConfigureAwait(true);

                InvitationCode = invitationToken.Serialize();
                SpinnerActive = false;

                // If exit was pressed after the token arrived, this throws, so the connection
                // cleanup below is skipped.
                CreateInvitationCodeCancellationToken?.ThrowIfCancellationRequested();

                await reconnectService.CleanupConnectionAsync()
                                      .ConfigureAwait(true);
            }
            catch (OperationCanceledException) { }
            catch (Exception err)
            {
                // If creation failed, SpinnerActive is still true and InvitationCode keeps its
                // previous value.
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, err)
                                            .ConfigureAwait(true);
            }

        }

        private async Task<Token> InviteUserAsync(Guid userId, CancellationToken cancellationToken)
        {
            return await TokenManager.CreateInvitationTokenAsync(userId, cancellationToken)
                                     .ConfigureAwait(true);
        }

        private async Task OnShareInvitationCodeAsync()
        {
            // The code is null until creation succeeds, so pressing share before then does
            // nothing.
            if (InvitationCode == null)
            {
                return;
            }
            await invitationService.ShareInvitationAsImageAndSharesheetAsync(InvitationCode, "tempinvitationqr.png")
                                   .ConfigureAwait(true);
        }

        private async Task OnExitAsync()
        {
            // Cancels before navigating, so an unfinished creation stops and its connection
            // cleanup is skipped.
            Cancel();
            await NavigationService
                .NavigateAsync("ReconnectPage")
                .ConfigureAwait(true);
        }

        /// <summary>
        /// A second call only repeats Cancel on a null source, which does nothing.
        /// </summary>
        public void Dispose()
        {
            Cancel();

            if (createInvitationCodeCancellationTokenSource != null)
            {
                createInvitationCodeCancellationTokenSource.Dispose();
                createInvitationCodeCancellationTokenSource = null;
            }
            CreateInvitationCodeCancellationToken = null;

        }

        public void Cancel()
        {
            // Does nothing when no creation has started yet.
            createInvitationCodeCancellationTokenSource?.Cancel();
        }
    }
}
