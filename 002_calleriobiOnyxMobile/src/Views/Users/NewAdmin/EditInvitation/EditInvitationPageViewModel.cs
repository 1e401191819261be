/*
 * Backs a page for managing one user's invitation. On arrival it reads the selected user's id from
 * the navigation parameters and keeps it for later. Each command then navigates away and passes
 * that id on under the same "SelectedUserId" key. Exit simply returns to the user detail page.
 * Revoke first removes the user's invitation token through the token manager and then returns to
 * the detail page. The create command opens the invitation code page instead.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.LocalMode;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.EditInvitation
{
    public class EditInvitationPageViewModel : Common.PageViewModels.PageViewModel
    {
        #region Constructors
        public EditInvitationPageViewModel(IBaseServices baseServices, ITokenManager tokenManager)
            : base(baseServices)
        {
            TokenManager = tokenManager;
            ExitCommand = this.CreateCommand(OnExitAsync);
            RevokeInvitationCommand = this.CreateCommand(OnRevokeInvitationAsync);
            CreateInvitationCodeCommand = this.CreateCommand(OnCreateInvitationCodeAsync);
        }
        #endregion

        #region Properties
        public ICommand ExitCommand { get; set; }

        public ICommand RevokeInvitationCommand { get; set; }
        public ICommand CreateInvitationCodeCommand { get; set; }

        /// <summary>
        /// Written only in OnNavigatedTo and read by every command, so navigation must reach this
        /// page before any command runs.
        /// </summary>
        private Guid userId;

        private ITokenManager TokenManager { get; }
        #endregion

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // This key must match the one the caller used; the commands send the id back under the
            // same key.
            userId = parameters.GetValue<Guid>("SelectedUserId");
        }

        #region Command Execution
        private async Task OnExitAsync()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("SelectedUserId", userId);

            await NavigationService.NavigateAsync("UserDetailPage", navigationParameters).ConfigureAwait(true);
        }

        /// <summary>
        /// The token removal is awaited before navigating, so the detail page loads after the token
        /// is gone; if removal throws, no navigation happens.
        /// </summary>
        private async Task OnRevokeInvitationAsync()
        {
            //revoke invitation code
            await TokenManager.RemoveInvitationTokenAsync(userId, CancellationToken.None).ConfigureAwait(true);

            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("SelectedUserId", userId);

            await NavigationService.NavigateAsync("UserDetailPage", navigationParameters).ConfigureAwait(true);
        }

        private async Task OnCreateInvitationCodeAsync()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("SelectedUserId", userId);

            await NavigationService.NavigateAsync("InvitationCodeLMPage", navigationParameters).ConfigureAwait(true);
        }
        #endregion
    }
}
