/*
 * Keeps the device's push registration with the backend in step with sign-in, sign-out, token
 * changes and the user's notification setting. Register wires up the handlers. Every handler
 * except sign-out updates the stored token or user id and then runs TryRegisterDeviceAsync while
 * holding one static semaphore. Registration needs both a token and a user id, respects the
 * server-side Off setting, and does a one-time unregister per platform migration key before
 * registering. The secure-storage entry "cached_device_token" records the current registration:
 * RegisterDeviceAsync writes it, and UnregisterDeviceAsync reads and removes it.
 */
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.PushNotification;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Shiny.Push;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Core.PushNotification
{
    [SuppressMessage("Desgin", "CA1031:Do not catch general exception types", Justification = "Exceptions need to be swallowed in some cases")]
    public class NotificationRegistrationService
    {
        /// <summary>
        /// The time in milliseconds that the sign-in handler waits before taking the semaphore; the
        /// default is 8 × 1000 = 8000. The property is static, so a change affects every instance.
        /// </summary>
        public static int WorkaroundDelayMiliseconds { get; set; } = 8 * 1000;
        private const string NotificationMigrationExecutedKeyAndroid = "notification_migration_executed_fcm";
        private const string NotificationMigrationExecutedKeyIos = "notification_migration_executed";
        /// <summary>
        /// Chosen once, from the platform, in the constructor. While the preference under this key
        /// is false, the next registration first unregisters the device.
        /// </summary>
        private readonly string notificationMigrationToTitleTranslatedTemplateExecutedKey;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IAuthenticationService authenticationService;
        private readonly IPushNotificationService pushNotificationService;
        private readonly IDeviceInstallationService deviceInstallationService;
        private readonly ISecureStorageService secureStorageService;
        private readonly IEventAggregator eventAggregator;
        private readonly IPreferenceStorageService preferenceStorageService;
        private readonly ILogger<NotificationRegistrationService> logger;
        /// <summary>
        /// Registration goes ahead only when this token is non-blank and storedUserObjectId is not
        /// Guid.Empty. Sign-out sets the id back to Guid.Empty.
        /// </summary>
        private string? storedDeviceToken;
        private Guid storedUserObjectId;
        /// <summary>
        /// A single slot shared by all instances. The sign-in, token and settings handlers hold it
        /// for their whole registration pass, so stored state and backend calls do not interleave.
        /// The sign-out handler and outside callers of TryRegisterDeviceAsync do not take it.
        /// </summary>
        private static readonly SemaphoreSlim notificationUpdateSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Read through the provider on every access rather than kept in a field.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        public NotificationRegistrationService(
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IAuthenticationService authenticationService,
            IPushNotificationService pushNotificationService,
            IDeviceInstallationService deviceInstallationService,
            ISecureStorageService secureStorageService,
            IEventAggregator eventAggregator,
            IPreferenceStorageService preferenceStorageService,
            ILogger<NotificationRegistrationService> logger)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.pushNotificationService = pushNotificationService ?? throw new ArgumentNullException(nameof(pushNotificationService));
            this.deviceInstallationService = deviceInstallationService ?? throw new ArgumentNullException(nameof(deviceInstallationService));
            this.secureStorageService = secureStorageService ?? throw new ArgumentNullException(nameof(secureStorageService));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentException(null, nameof(preferenceStorageService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.notificationMigrationToTitleTranslatedTemplateExecutedKey = DeviceInfo.Platform == DevicePlatform.iOS ? NotificationMigrationExecutedKeyIos : NotificationMigrationExecutedKeyAndroid;
        }

        /// <summary>
        /// Call this once. Each call adds another subscription to every event, and each duplicate
        /// subscription would run a full registration pass.
        /// </summary>
        public void Register()
        {
            deviceInstallationService.TokenAcquired += DeviceInstallationService_TokenAcquired;
            authenticationService.UserSignedIn += AuthenticationService_UserSignedIn;
            authenticationService.UserSigningOut += AuthenticationService_UserSigningOut;
            eventAggregator.GetEvent<PushNotificationSettingsChangedEvent>().Subscribe((receivePushNotifications) => UpdateRegistration(receivePushNotifications));
        }

        /// <summary>
        /// Unregisters before clearing the user id, so any later TryRegisterDeviceAsync returns
        /// early until the next sign-in sets the id again.
        /// </summary>
        private async Task AuthenticationService_UserSigningOut(object sender, EventArgs e)
        {
            await UnregisterDeviceAsync().ConfigureAwait(true);
            storedUserObjectId = Guid.Empty;
        }

        private async void AuthenticationService_UserSignedIn(object sender, UserSignedInEventArgs e)
        {
            // Workaround
            await Task.Delay(WorkaroundDelayMiliseconds).ConfigureAwait(true);

            await notificationUpdateSemaphore.WaitAsync().ConfigureAwait(true);
            try
            {
                storedUserObjectId = e.UserObjectId;
                await TryRegisterDeviceAsync().ConfigureAwait(true);
            }
            catch (Authentication.Exceptions.NotLoggedInException ex)
            {
                logger.LogError(ex, "Failed to register device on AuthenticationService_UserSignedIn");
            }
            finally
            {
                notificationUpdateSemaphore.Release();
            }
        }

        private async void DeviceInstallationService_TokenAcquired(object sender, TokenAcquiredEventArgs e)
        {
            await notificationUpdateSemaphore.WaitAsync().ConfigureAwait(true);
            try
            {
                // The new token replaces the stored one before registering, so RegisterDeviceAsync
                // compares it against the cached token.
                storedDeviceToken = e.Token;
                await TryRegisterDeviceAsync().ConfigureAwait(true);
            }
            finally
            {
                notificationUpdateSemaphore.Release();
            }
        }

        private async void UpdateRegistration(bool receivePushNotifications)
        {
            await notificationUpdateSemaphore.WaitAsync().ConfigureAwait(true);
            try
            {
                // true registers the device and false unregisters it.
                if (receivePushNotifications)
                {
                    await TryRegisterDeviceAsync().ConfigureAwait(true);
                }
                else
                {
                    await UnregisterDeviceAsync().ConfigureAwait(true);
                }
            }
            finally
            {
                notificationUpdateSemaphore.Release();
            }
        }

        public async Task TryRegisterDeviceAsync()
        {
            // storedDeviceToken may be null when registered to backend server (e.g. silent push)
            if (string.IsNullOrWhiteSpace(storedDeviceToken) || storedUserObjectId == Guid.Empty)
            {
                storedDeviceToken = deviceInstallationService.Token;
            }

            // Token potentially not retrieved yet on iOS (delegate may not be called after using Shiny Push directly)
            if (string.IsNullOrWhiteSpace(storedDeviceToken) && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                try
                {
                    PushAccessState result = await Shiny.ShinyHost.Resolve<IPushManager>().RequestAccess().ConfigureAwait(true);
                    deviceInstallationService.SetTokenWithoutAcquiredEvent(result.RegistrationToken);
                    storedDeviceToken = result.RegistrationToken;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "TryRegisterDeviceAsync: cannot request Push Notification token");
                }
            }

            if (string.IsNullOrWhiteSpace(storedDeviceToken) || storedUserObjectId == Guid.Empty)
            {
                return;
            }

            try
            {
                // If the user is logged in and the server reports notifications as Off, the device
                // is unregistered and nothing is registered. A failed user fetch is logged, and
                // registration continues.
                if (authenticationService.IsUserLoggedIn())
                {
                    UserDTO currentUser = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                    if (currentUser.PushNotificationSettings == PushNotificationSettingsEnum.Off)
                    {
                        await UnregisterDeviceAsync().ConfigureAwait(true);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error: cannot get current user info.");
            }

            // On the first pass per platform key, unregistering removes "cached_device_token", so
            // RegisterDeviceAsync below cannot skip on a matching cached token and registers the
            // device again. The flag is set even if the unregister failed, because
            // UnregisterDeviceAsync logs its errors rather than throwing them.
            if (!preferenceStorageService.GetPreferenceByValue(notificationMigrationToTitleTranslatedTemplateExecutedKey, false))
            {
                await UnregisterDeviceAsync().ConfigureAwait(true);

                preferenceStorageService.SetPreferenceByValue(notificationMigrationToTitleTranslatedTemplateExecutedKey, true);
            }

            await RegisterDeviceAsync(storedDeviceToken, storedUserObjectId).ConfigureAwait(true);
        }

        private async Task UnregisterDeviceAsync()
        {
            try
            {
                // No cached token means no recorded registration, so the method returns without a
                // backend call. ConfigureAwait(false) lets the rest of the method continue off the
                // calling context.
                string cachedToken = await secureStorageService.GetAsync("cached_device_token").ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(cachedToken))
                {
                    // Device is not registered -> Nothing to unregister
                    return;
                }

                // Get Backend Notification Hub Id
                string deviceId = deviceInstallationService.GetDeviceId();
                // This throw lands in the catch below, so a missing device id is only logged.
                if (string.IsNullOrWhiteSpace(deviceId))
                {
                    throw new InvalidOperationException("Unable to resolve an ID for the device.");
                }

                await pushNotificationService.UnregisterDeviceAsync(deviceId).ConfigureAwait(true);
                logger.LogInformation("UnregisterDeviceAsync: Successfully called UnregisterDeviceAsync.");

                // turnOffNotifications on backend may fail because UnregisterDeviceAsync is called twice, i.e. retried
                secureStorageService.Remove("cached_device_token");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to unregister device");
            }
        }

        private async Task RegisterDeviceAsync(string token, Guid userObjectId)
        {
            // Make sure we have a logged in user before attempting device registration against the API
            try
            {
                // GetUserContext is called only to see whether it throws NotLoggedInException; its
                // result is discarded.
                authenticationService.GetUserContext();
            }
            catch (Authentication.Exceptions.NotLoggedInException)
            {
                logger.LogInformation("RegisterDeviceAsync: User is not logged in.");
                return;
            }

            try
            {
                // Prevent attempting to register twice when a token gets reaquired across app restarts
                var cachedToken = await secureStorageService.GetAsync("cached_device_token").ConfigureAwait(true);
                // Only the token is compared. A user change still leads to a new registration,
                // because sign-out's unregister removes the cached token when it succeeds.
                if (cachedToken == token)
                {
                    return;
                }

                var deviceInstallation = deviceInstallationService.GetDeviceInstallation(userObjectId);
                await pushNotificationService.RegisterDeviceAsync(deviceInstallation).ConfigureAwait(true);
                logger.LogInformation("RegisterDeviceAsync: Successfully called RegisterDeviceAsync.");
                // The cache stores deviceInstallation.PushChannel, and the next call compares that
                // value with its token argument.
                await secureStorageService.SetAsync("cached_device_token", deviceInstallation.PushChannel).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to register device");
            }
        }
    }
}
