/*
 * Drives the notification list page. The page loads the signed-in user once. On each navigation to
 * the page, and on each refresh, it fetches that user's notifications from the user service, sorts
 * them newest first and wraps each in a NotificationViewModel. Access-log notifications are first
 * expanded through the access-log client, and those that cannot be expanded are deleted on the
 * server instead of shown. Taps are routed by category to a support wizard, a support-status
 * check, an invitation page or a key-recovery page. The stored user and the Notifications
 * collection, with its CollectionChanged subscription, are shared by all of these paths.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessLog;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Support;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.Support;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.FormsServices.Support;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.Support;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Constants;

namespace callerio.biOnyx.Mobile.Views.NotificationCenter
{

    /// <summary>
    /// Implements IInitializeAsync so Prism navigation can await InitializeAsync when the page is
    /// created. It relies on PageViewModel for IsBusy, NavigationService and the command helpers.
    /// </summary>
    public class NotificationCenterPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ISupportActionService supportActionService;
        private readonly IServiceClientProvider<IAccessLogServiceClient> accessLogClientProvider;
        private readonly IServiceClientProvider<ISupportServiceClient> supportServiceClientProvider;
        private readonly ILogger<NotificationCenterPageViewModel> logger;

        private bool isRefreshing = false;
        /// <summary>
        /// Set only by InitializeAsync. Every server call below reads its UserObjectId.Value, so it
        /// has no value until that lookup succeeds.
        /// </summary>
        private UserDTO currentUser;
        /// <summary>
        /// Replaced with a new collection on each load rather than cleared. This is why the
        /// CollectionChanged handler is detached from the old instance before reloading.
        /// </summary>
        private ObservableCollection<NotificationViewModel> notifications;

#region Commands

        public ICommand RefreshCommand { get; }
        public ICommand DeleteNotificationCommand { get; }
        public ICommand SelectNotificationCommand { get; }
        public ICommand GoToNotificationSettingsCommand { get; }

#endregion

#region Services

        /// <summary>
        /// Each access reads the provider's current ServiceClient instead of keeping a copy in a
        /// field.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;
        private IAccessLogServiceClient AccessLogServiceClient => accessLogClientProvider.ServiceClient;
        private ISupportServiceClient SupportClient => supportServiceClientProvider.ServiceClient;

#endregion

#region Constructor

        public NotificationCenterPageViewModel(IServiceClientProvider<IUserServiceClient> userClientProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ISupportActionService supportActionService,
            IServiceClientProvider<IAccessLogServiceClient> accessLogClientProvider,
            IServiceClientProvider<ISupportServiceClient> supportServiceClientProvider,
            ILogger<NotificationCenterPageViewModel> logger) : base(baseServices)
        {
            // Every dependency is required, so a null one fails construction immediately.
            this.accessLogClientProvider = accessLogClientProvider ?? throw new ArgumentNullException(nameof(accessLogClientProvider));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.supportServiceClientProvider = supportServiceClientProvider ?? throw new ArgumentNullException(nameof(supportServiceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.supportActionService = supportActionService ?? throw new ArgumentNullException(nameof(supportActionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Refresh reuses the full page load, which also resets IsRefreshing whether the load
            // finishes or fails.
            this.RefreshCommand = this.CreateCommand(this.HandleOnNavigatedToAsync);
            // The payload is cast directly, so a command parameter that is not a
            // NotificationViewModel throws InvalidCastException.
            this.DeleteNotificationCommand = this.CreateCommand<object>(async (payload) =>
            {
                await DeleteNotificationAsync((NotificationViewModel) payload).ConfigureAwait(true);
            });
            this.SelectNotificationCommand = this.LoadingCommand<NotificationViewModel>(this.SelectNotificationAsync);
            this.GoToNotificationSettingsCommand = this.CreateCommand(this.GoToNotificationSettingsAsync);
        }
#endregion

#region Properties

        public ObservableCollection<NotificationViewModel> Notifications
        {
            get => notifications;
            set
            {
                // IsNotificationAvailable is computed from this collection, so replacing the
                // collection must also raise a change for it.
                this.SetProperty(ref notifications, value);
                this.RaisePropertyChanged(nameof(IsNotificationAvailable));
            }
        }

        /// <summary>
        /// False both when the collection is null and when it is empty.
        /// </summary>
        public bool IsNotificationAvailable => Notifications?.Any() == true;

        public bool IsRefreshing
        {
            get => this.isRefreshing;
            set => this.SetProperty(ref this.isRefreshing, value);
        }

#endregion

#region InitializeAsync

        /// <summary>
        /// Fetches the current user once, passing false to GetCurrentUserAsync. A
        /// ForbiddenException sends the app to the logged-out page, and any other error is shown as
        /// a connection error. In both cases currentUser is left as it was, so later loads and
        /// deletes have no user to read.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                var currentUser = await this.UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                this.currentUser = currentUser;
            }
            catch (ForbiddenException)
            {
                await this.NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
        }
#endregion

#region ViewModelBase

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The returned task is not awaited. HandleOnNavigatedToAsync catches every exception
            // itself, so failures surface as a displayed error.
            this.HandleOnNavigatedToAsync();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Detaches the handler so a page that is no longer shown stops raising
            // IsNotificationAvailable changes for its collection.
            if(this.Notifications != null)
                this.Notifications.CollectionChanged -= Notifications_CollectionChanged;
        }

#endregion

#region Handlers

        /// <summary>
        /// Full reload used by both navigation and RefreshCommand. It sets IsBusy, detaches the
        /// handler, fetches and rebuilds the list, then clears IsRefreshing. Any exception clears
        /// IsRefreshing and shows a connection error, and IsBusy is cleared in finally on every
        /// path.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync()
        {
            this.logger.LogDebug("enter NotificationCenterPage");
            try
            {
                this.IsBusy = true;

                // Detached before the reload because ParseNotifcationDtosAsync builds a fresh
                // collection and attaches the handler to that one. Without this step the old
                // collection would stay wired to the handler.
                if(this.Notifications != null)
                    this.Notifications.CollectionChanged -= Notifications_CollectionChanged;

                await this.GetNotificationsAsync().ConfigureAwait(true);

                this.IsRefreshing = false;

                // Items are added to the new collection before the handler is attached, so this
                // raise is what lets the view see the final count.
                this.RaisePropertyChanged(nameof(this.IsNotificationAvailable));
            }
            catch (Exception e)
            {
                this.IsRefreshing = false;
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Keeps IsNotificationAvailable in step with later adds and removes, such as a single
        /// delete that empties the list.
        /// </summary>
        private void Notifications_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(IsNotificationAvailable));
        }
#endregion

#region Private

        /// <summary>
        /// Asks the server for a refreshed list for the current user. The list is passed on sorted
        /// by Timestamp descending, so the newest notification comes first.
        /// </summary>
        private async Task GetNotificationsAsync()
        {
            var rawNotifications = await this.UserClient
                .GetNotificationsForUserAsync(this.currentUser.UserObjectId.Value,
                    refresh: true).ConfigureAwait(true);

            await ParseNotifcationDtosAsync(rawNotifications.OrderByDescending(n => n.Timestamp)).ConfigureAwait(true);
        }

        /// <summary>
        /// Rebuilds Notifications from the given DTOs, keeping their order. Entries that are not
        /// access logs are wrapped as they are. Access-log entries are replaced by the result of
        /// BuildEncryptedNotificationAsync, and a null result means the notification is deleted on
        /// the server and left out. IsBusy is cleared as soon as an entry is added, so the list can
        /// appear while later entries are still being built.
        /// </summary>
        public async Task ParseNotifcationDtosAsync(IEnumerable<NotificationOverviewDTO> rawNotifications)
        {
            // Clear the cache of access log records to ensure that current data will be retrieved from the backend.
            AccessLogServiceClient.InvalidateEncryptedAccessLogCache();

            this.Notifications = new ObservableCollection<NotificationViewModel>();
            foreach (var notification in rawNotifications)
            {
                if(notification.Category != NotificationCategoryEnum.AccessLog)
                {
                    this.Notifications.Add(
                        new NotificationViewModel(
                            notification
                        ));
                    IsBusy = false;
                }
                else
                {
                    var extendedNotification =
                        await AccessLogServiceClient.BuildEncryptedNotificationAsync(notification).ConfigureAwait(true);

                    if (extendedNotification != null)
                    {
                        Notifications.Add(new NotificationViewModel(extendedNotification));
                        this.IsBusy = false;
                    }
                    else
                    {
                        // DeleteNotificationAsync handles its own errors, so a failed delete does
                        // not stop the loop.
                        await DeleteNotificationAsync(new NotificationViewModel(notification)).ConfigureAwait(true);
                    }
                }
            }

            // Example: three access-log entries that all build to null leave an empty list. The
            // user's whole server-side list is then deleted, and the empty state is announced.
            if (this.Notifications != null && this.Notifications.Count == 0)
            {
                await this.DeleteAllNotificationsAsync().ConfigureAwait(false);
                this.RaisePropertyChanged(nameof(IsNotificationAvailable));
            }

            // Attached after the fill, so only later changes, such as deletes from the page, raise
            // IsNotificationAvailable through the handler.
            this.Notifications.CollectionChanged += Notifications_CollectionChanged;
        }

        /// <summary>
        /// Deletes one notification on the server first, then removes it from the local list, so a
        /// failed call leaves the item shown. A ForbiddenException leads to the logged-out page and
        /// other errors are displayed; neither is rethrown. Every path ends with
        /// DeactivateBusyDelayed(0), pairing the ActivateBusyDelayed(1000) at the start.
        /// </summary>
        private async Task DeleteNotificationAsync(NotificationViewModel notification)
        {
            try
            {
                this.ActivateBusyDelayed(1000);

                await this.UserClient
                    .DeleteNotificationForUserAsync(this.currentUser.UserObjectId.Value, notification.Notification.Id)
                    .ConfigureAwait(true);

                this.Notifications.Remove(notification);

                this.DeactivateBusyDelayed(0);
            }
            catch (ForbiddenException)
            {
                this.DeactivateBusyDelayed(0);
                await this.NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                this.DeactivateBusyDelayed(0);
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Routes a tap by category. Four support kinds open the support wizard directly, and other
        /// support notifications are checked against the server first. Invitations and key-recovery
        /// requests open their own pages, and any other category does nothing.
        /// </summary>
        private async Task SelectNotificationAsync(NotificationViewModel notification)
        {
            if (notification.Notification.Category == NotificationCategoryEnum.Support)
            {
                if(notification.Notification.IsCollectBiometricDataNotification() ||
                   notification.Notification.IsSensorRotationAndFlipNotification() ||
                   notification.Notification.IsCollectAppLogsNotification() || 
                   notification.Notification.IsSendAppLogsNotification())
                {
                    await HandleConfirmSupportAccessNotificationTapAsync(notification).ConfigureAwait(true);
                }
                else
                {
                    await HandleSupportNotificationTapAsync(notification).ConfigureAwait(true);
                }
            }
            else if(notification.Notification.Category == NotificationCategoryEnum.Invitation)
            {
                await HandleInvitationNotificationTapAsync(notification).ConfigureAwait(true);
            }
            else if (notification.Notification.Category == NotificationCategoryEnum.KeyRecoveryRequest)
            {
                await this.HandleKeyRecoveryRequestNotificationTapAsync(notification).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Follows the same pattern as DeleteNotificationAsync, but for the user's whole list; on
        /// success the local collection is cleared too.
        /// </summary>
        private async Task DeleteAllNotificationsAsync()
        {
            try
            {
                this.ActivateBusyDelayed(1000);

                await this.UserClient.DeleteAllNotificationsForUserAsync(this.currentUser.UserObjectId.Value)
                    .ConfigureAwait(true);

                this.Notifications.Clear();

                this.DeactivateBusyDelayed(0);
            }
            catch (ForbiddenException)
            {
                this.DeactivateBusyDelayed(0);
                await this.NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                this.DeactivateBusyDelayed(0);
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
        }

        private async Task GoToNotificationSettingsAsync()
        {
            await this.NavigationService.NavigateAsync("NotificationSettingsPage").ConfigureAwait(true);
        }

        /// <summary>
        /// Awaits the call and returns its result. DeactivateBusyDelayed(0) runs in finally, so the
        /// busy state ends whether the call returns or throws.
        /// </summary>
        private async Task<T> RunThenDeactivateBusyAsync<T>(Func<Task<T>> call)
        {
            try
            {
                return await call().ConfigureAwait(true);
            }
            finally
            {
                this.DeactivateBusyDelayed(0);
            }
        }

        /// <summary>
        /// Skips any status check: the support service builds the wizard navigation target from the
        /// notification, and the page navigates to it.
        /// </summary>
        private async Task HandleConfirmSupportAccessNotificationTapAsync(NotificationViewModel notification)
        {
            var wiz = await this.supportActionService.StartSupportWizardAsync(notification.Notification)
                .ConfigureAwait(true);

            await this.NavigationService.NavigateAsync(wiz).ConfigureAwait(true);
        }

        /// <summary>
        /// Opens the support wizard only for a live request. The notification is deleted instead
        /// when it cannot be decoded, when its transaction id is Guid.Empty, or when the server
        /// status result is not Success. All three of these cases return without showing a message.
        /// </summary>
        private async Task HandleSupportNotificationTapAsync(NotificationViewModel notification)
        {
            var requestNotification = notification.Notification.DecodeFromNotification();
            if (requestNotification == null)
            {
                await DeleteNotificationAsync(notification).ConfigureAwait(true);
                return;
            }

            var transactionId = requestNotification.GetTransactionId();
            if (transactionId == Guid.Empty)
            {
                await DeleteNotificationAsync(notification).ConfigureAwait(true);
                return;
            }

            ActivateBusyDelayed(1000); 
            // The busy indicator is deactivated either way; if this throws, the exception goes to
            // the command.
            var statusDto = await this.RunThenDeactivateBusyAsync(
                () => this.SupportClient.GetSupportDataStatusAsync(transactionId)).ConfigureAwait(true);

            if (statusDto.Result != SupportDataResult.Success)
            {
                await DeleteNotificationAsync(notification).ConfigureAwait(true);
                return;
            }

            var allowNavigation = true;
            // Example: a state of DataRejectedByBackend deletes the notification, then shows the
            // already-handled error and returns without opening the wizard. Any state not listed
            // here keeps allowNavigation true.
            switch (statusDto.State) 
            {
                case SupportRequestState.ProvidedByBackend:
                case SupportRequestState.ConfirmRejectedByApp:
                case SupportRequestState.DataRejectedByApp:
                case SupportRequestState.DataRejectedByBackend:
                    allowNavigation = false;
                    await DeleteNotificationAsync(notification).ConfigureAwait(true);
                    break;
            }
           
            if (allowNavigation == false)
            {
                var miss =  string.Format("Support-Data-Request-ID:{0} State:{1} already handled. Removing notification ...",
                    transactionId, statusDto.State);
                await this.userInteractionService.DisplayErrorAsync(Translations.Error, miss).ConfigureAwait(true);
                return;
            }

            var wiz = await this.supportActionService.StartSupportWizardAsync(notification.Notification)
               .ConfigureAwait(true);

            await this.NavigationService.NavigateAsync(wiz).ConfigureAwait(true);
        }

        private async Task HandleInvitationNotificationTapAsync(NotificationViewModel notification)
        {
            NavigationParameters navigationParameters = new NavigationParameters();

            // The invitationId property is parsed as a Guid. If it is missing or not a Guid, invId
            // stays Guid.Empty, and that value goes into the confirm-invitation page path.
            notification.Notification.Properties.TryGetValue("invitationId", out string uniqueInvitationId);
            if (Guid.TryParse(uniqueInvitationId, out Guid invId))
                navigationParameters.Add("confirmInvitationGuid", invId);

            await this.NavigationService
                .NavigateAsync(NavigationConstants.Invitation.GetConfirmInvitationPage(invId))
                .ConfigureAwait(true);
        }

        private async Task HandleKeyRecoveryRequestNotificationTapAsync(NotificationViewModel notification)
        {
            var navParameters = new NavigationParameters();

            // Reads requestId and adds it as RequestGuid only when it parses as a Guid, so the
            // recovery page may receive no id.
            notification.Notification.Properties.TryGetValue("requestId", out string uniqueRecoveryRequestId);
            if (Guid.TryParse(uniqueRecoveryRequestId, out Guid requestGuid))
                navParameters.Add("RequestGuid", requestGuid);

            await this.NavigationService.NavigateAsync("SendRecoveryCodePage", navParameters).ConfigureAwait(true);
        }
#endregion
    }
}
