/*
 * Loads the current user's push notification preference and lets the page switch all push
 * notifications on or off. InitializeAsync fetches the user and sets the bool property, whose
 * change callback runs the async handler. The handler compares the requested value with the cached
 * user's setting and sends an update only when they differ. After a successful update it asks the
 * registration service to try registering the device, stores the new value locally and publishes
 * the bool through the event aggregator. A static semaphore serializes these changes, and
 * connection errors on both paths go to the user interaction service.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.PushNotification;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Views.NotificationCenter.Settings
{
    public class NotificationSettingsPageViewModel : PageViewModel, IInitializeAsync
    {
        /// <summary>
        /// Static with a count of one, so only one change runs at a time across every instance of
        /// this view model.
        /// </summary>
        private static readonly SemaphoreSlim turnOnOffNotificationSemaphore = new SemaphoreSlim(1, 1);
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly NotificationRegistrationService notificationRegistrationService;

        private IUserServiceClient UserClient => userClientProvider.ServiceClient;
        /// <summary>
        /// Stays null until InitializeAsync succeeds, and serves as the local copy of the stored
        /// setting that each change is compared against.
        /// </summary>
        private UserDTO currentUser;

        private bool receivePushNotificationsSetting;
        private readonly IEventAggregator eventAggregator;

        public bool ReceivePushNotificationsSetting
        {
            get => receivePushNotificationsSetting;
            set
            {
                _ = SetProperty(ref receivePushNotificationsSetting, value, async () => await OnChangedReceivePushNotificationsSettingAsync().ConfigureAwait(true));
            }
        }

        public NotificationSettingsPageViewModel(
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IEventAggregator eventAggregator,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            NotificationRegistrationService notificationRegistrationService,
            ILogger<NotificationSettingsPageViewModel> logger) : base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.notificationRegistrationService = notificationRegistrationService ?? throw new ArgumentNullException(nameof(notificationRegistrationService));
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                currentUser = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                // Any stored value other than AllPushNotification shows as false.
                ReceivePushNotificationsSetting = currentUser.PushNotificationSettings == PushNotificationSettingsEnum.AllPushNotification;
            }
            catch (Exception ex)
            {
                // If the fetch throws before any user was loaded, currentUser stays null, so later
                // toggles send nothing.
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        private async Task OnChangedReceivePushNotificationsSettingAsync()
        {
            await turnOnOffNotificationSemaphore.WaitAsync().ConfigureAwait(true);
            // Read after the semaphore is acquired, so it reflects the property's value at that
            // moment rather than when the change was triggered; for example, true maps to
            // AllPushNotification.
            var receivePushNotification = ReceivePushNotificationsSetting ? PushNotificationSettingsEnum.AllPushNotification : PushNotificationSettingsEnum.NoPushNotification;
            // When no user was loaded, or the value already matches the stored setting, as when
            // InitializeAsync loads it, nothing is sent; the semaphore is released here because
            // this early return sits outside the finally.
            if (currentUser == null || currentUser.PushNotificationSettings == receivePushNotification)
            {
                _ = turnOnOffNotificationSemaphore.Release();
                return;
            }
            try
            {
                var updatedPushTokenReceiverDTO = new CreateOrUpdateUserDTO() { PushNotificationSettings = receivePushNotification };
                // The cached setting is updated only after the server update and device
                // registration both complete without throwing; on failure it keeps the old value.
                await UserClient.UpdateAdminUserAsync(currentUser.UserId, updatedPushTokenReceiverDTO).ConfigureAwait(true);
                await notificationRegistrationService.TryRegisterDeviceAsync().ConfigureAwait(true);
                currentUser.PushNotificationSettings = receivePushNotification;
                // Subscribers receive the bool value, not the enum.
                eventAggregator.GetEvent<PushNotificationSettingsChangedEvent>().Publish(ReceivePushNotificationsSetting);
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            } finally
            {
                // Runs after both a successful update and a handled failure, so the next change
                // can proceed.
                _ = turnOnOffNotificationSemaphore.Release();
            }
        }
    }
}
