/*
 * View model for a restore page offering three routes: scanning a QR code, leaving to the
 * dashboard, or recovering without a backup code. InitializeAsync loads the current user, the
 * system's user overview and the user's own role. It keeps the user list and sets a flag saying
 * whether an admin-assisted restore is possible. NoBackupCodeCommand reads that state. When the
 * flag is set, it resumes a pending recovery request if that request's admin is found, or
 * otherwise starts a new admin restore; without the flag it shows the no-backup page.
 */
using DryIoc;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.KeyRecovery;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Views.Restore;
using callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery;
using callerio.biOnyx.Shared.Models.DTO.User;
using Polly;
using Prism.Navigation;
using Shiny.BluetoothLE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Restore
{
	public class QrTransferPageViewModel : PageViewModel, IInitializeAsync
	{
        #region Properties

        /// <summary>
        /// Stays false until InitializeAsync completes its checks; while false, OnNoBackupCodeAsync
        /// never reads users.
        /// </summary>
        private bool isRestoreFromAdminPossible = false;

        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        private readonly IKeyRecoveryService keyRecoveryService;

        /// <summary>
        /// Assigned in InitializeAsync before the flag can become true; searched by admin id when
        /// resuming a pending request.
        /// </summary>
        private IEnumerable<UserOverviewDTO> users;

        #endregion Properties

        public QrTransferPageViewModel(IServiceClientProvider<IUserServiceClient> userClientProvider, IKeyRecoveryService keyRecoveryService, IBaseServices baseServices) : base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.keyRecoveryService = keyRecoveryService ?? throw new ArgumentNullException(nameof(keyRecoveryService));
        }

        #region Commands

        public ICommand ContinueCommand => CreateCommand(OnContinueAsync);
        private async Task OnContinueAsync()
        {
            await NavigationService.NavigateAsync("ScanQrCodePage").ConfigureAwait(true);
        }

        public ICommand ExitCommand => CreateCommand(OnExitAsync);
        private async Task OnExitAsync()
        {
            // The leading slash makes this an absolute Prism navigation, which replaces the
            // navigation stack instead of pushing onto it.
            await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
        }

        public ICommand NoBackupCodeCommand => CreateCommand(OnNoBackupCodeAsync);
        private async Task OnNoBackupCodeAsync()
        {
            if (isRestoreFromAdminPossible)
            { 
                IsBusy = true;
                try
                {
                    //select admin
                    var pendingRequests = await keyRecoveryService.GetPendingRecoveryRequest4RequesterAsync().ConfigureAwait(true);
                    if (pendingRequests != null && pendingRequests.Any())
                    {
                        // Only the first pending request is considered; if its admin is not in
                        // users, control falls through to starting a new admin restore.
                        var request = pendingRequests.First();
                        var selectedAdmin = users.FirstOrDefault(u => u.UserId == request.AdminUserId);
                        if (selectedAdmin != null)
                        {
                            var p = new NavigationParameters();
                            p.Add("SelectedAdmin", selectedAdmin);
                            p.Add("RequestGuid", request.RequestId);

                            await NavigationService.NavigateAsync("EnterRecoveryCodePage", p).ConfigureAwait(true);
                            // Returning here skips the RestoreFromAdminStartPage navigation below,
                            // after the finally block has cleared IsBusy.
                            return;
                        }
                    }
                }
                finally
                {
                    // Runs even when the request lookup throws; the exception then propagates and
                    // no navigation happens.
                    IsBusy = false;
                }
                // Reached when there are no pending requests, or when the first request's admin is
                // not in users.
                await NavigationService.NavigateAsync("RestoreFromAdminStartPage").ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync("NoBackupCodePage").ConfigureAwait(true);
            }
        }

        #endregion Commands

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            IsBusy = true;
            try
            {
                UserDTO currentUser = await UserClient.GetCurrentUserAsync(true).ConfigureAwait(true);

                users = (await UserClient.GetUserOverviewForCurrentSystemAsync().ConfigureAwait(true));
                // Deferred query over users; it is only evaluated by Any() when the flag is
                // computed.
                var admins = users.Where((u) => u.UserRole == UserRole.SystemAdmin);

                var userDetails = await UserClient.GetDetailsForUserAsync(currentUser.UserId).ConfigureAwait(true);
                IsSysAdmin = userDetails.UserRole == UserRole.SystemAdmin;

                // Both conditions must hold: for example, a non-admin user gets false here, so the
                // command sends them to NoBackupCodePage.
                this.isRestoreFromAdminPossible = IsSysAdmin && admins != null && admins.Any();
            }
            finally
            {
                // If any call above throws, isRestoreFromAdminPossible keeps its previous value,
                // which is false on first load.
                IsBusy = false;
			}
		}


        #region properties

        private bool isSysAdmin;
		public bool IsSysAdmin
		{
			get => isSysAdmin;
			set => SetProperty(ref isSysAdmin, value);
        }
        #endregion properties
    }
}
