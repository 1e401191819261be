/*
 * Handles push messages. Pushes that carry a platform notification are left for the system to
 * show. Data-only pushes that hold an encrypted access-log blob are decrypted, filtered, and
 * turned into a local notification. That notification's payload is the push data, including the
 * "systemId" that NotificationDelegate.OnEntry parses when the user taps it. When the log lacks a
 * device or function name, device rules are flagged for update, and a single warning notification
 * is shown, with at most one such warning every six hours.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.PushNotification;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.Encryption.Enricher;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1;
using callerio.biOnyx.Shared.Models.RuleSets;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Shiny;
using Shiny.Notifications;
using Shiny.Push;
using callerio.biOnyx.Mobile.FormsServices.Notification;
using System.Linq;
using callerio.biOnyx.Mobile.Core.AccessLog;
using Newtonsoft.Json;

namespace callerio.biOnyx.Mobile.FormsServices.Notification
{
    public class PushNotificationDelegate : IPushDelegate
    {
        private const int ValidNotificationPeriodMinutes = 30;
        private const int WaitingTimeForServicesMiliseconds = 500;
        private readonly IDeviceInstallationService deviceInstallationService;
        private readonly INotificationManager notificationManager;
        private readonly ILogger<CryptoEnricher> cryptoEnricherLogger;

        /// <summary>
        /// The time after which the next "data missing" warning may be shown. It starts at
        /// construction time, so the first failure always shows a warning.
        /// </summary>
        private DateTime lastFailureNotification;

        public PushNotificationDelegate(
                INotificationManager notificationManager,
                ILogger<CryptoEnricher> cryptoEnricherLogger,
                IDeviceInstallationService deviceInstallationService
            )
        {
            this.notificationManager = notificationManager;
            this.cryptoEnricherLogger = cryptoEnricherLogger;
            this.deviceInstallationService = deviceInstallationService;

            lastFailureNotification = DateTime.UtcNow;
        }

        /// <summary>
        /// Same flow as NotificationDelegate.OnEntry: polls for the service without limit, ignores
        /// the entry if "systemId" is missing and throws if it is not a GUID.
        /// </summary>
        public async Task OnEntry(PushNotification data)
        {
            if (!data.Data.TryGetValue("systemId", out string systemId) || string.IsNullOrEmpty(systemId))
            {
                return;
            }
            var notificationActionService = ShinyHost.Resolve<NotificationActionService>();
            while (notificationActionService is null)
            {
                await Task.Delay(WaitingTimeForServicesMiliseconds).ConfigureAwait(true);
                notificationActionService = ShinyHost.Resolve<NotificationActionService>();
            }

            await notificationActionService.ProcessFunctionNotificationActionAsync(System.Guid.Parse(systemId), data.Data).ConfigureAwait(true);
        }

        public async Task OnReceived(PushNotification data)
        {
            if (data.Notification != null)
            {
                return; // because we will have an native notification from firebase
            }

            // Any access state other than Denied counts as allowed. The request runs before every
            // data-only push is handled.
            var areNotificationsAllowed = await AreNotificationsAllowedByUserAsync().ConfigureAwait(false);
            if (!areNotificationsAllowed)
            {
                return;
            }

            try
            {
                var notificationData = data.Data;

                // Both the blob and the system id must be present and non-empty; otherwise the
                // push is dropped without a notification.
                if (notificationData.TryGetValue("silentPayloadJson", out string encryptedBlob)
                        && !encryptedBlob.IsEmpty()
                        && notificationData.TryGetValue("systemId", out string systemId)
                        && !systemId.IsEmpty())
                {
                    var encryptionKeyFactory = ShinyHost.Resolve<IEncryptionKeyProvider>();
                    // The key provider must be set up for this system before the enricher decrypts
                    // with it. Guid.Parse and Base64 decoding failures are caught by the catch
                    // below and logged.
                    await encryptionKeyFactory.InitKeyProviderAsync(Guid.Parse(systemId)).ConfigureAwait(true);
                    var encryptionDataProvider = EncryptionDataProvider.CreateForAccessLog(systemId);
                    var enricher = new CryptoEnricher(encryptionKeyFactory, encryptionDataProvider, cryptoEnricherLogger);
                    var received = await enricher
                        .DecryptBlobAsync(Convert.FromBase64String(encryptedBlob)).ConfigureAwait(true);

                    var accessLogMessageDtoBase = AccessLogHelper.GetTypedMessageContent(received, cryptoEnricherLogger);
                    // Only positive access-log messages can produce a notification; every other
                    // kind is dropped.
                    if (!(accessLogMessageDtoBase is AccessLogMessageDTOPositive accessLogMessageDto))
                    {
                        return;
                    }

                    if (!ShouldDisplayPushNotification(accessLogMessageDto))
                    {
                        return;
                    }

                    var (title, message) = GetTitleAndMessageForNotification(accessLogMessageDto);
                    // Both values are null when a missing-data warning was suppressed, so nothing
                    // is sent.
                    if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(message))
                    {
                        return;
                    }

                    await notificationManager.Send(new Shiny.Notifications.Notification
                    {
                        Title = title,
                        Message = message,
                        Payload = notificationData.ToDictionary(x => x.Key, x => x.Value),
                        Android = new AndroidOptions()
                        {
                            SmallIconResourceName = "@drawable/icons_ic_bionyx_android_status_white"
                        }
                    }).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                cryptoEnricherLogger.LogError(ex, "Something went wrong with the push notifcation");
            }
        }

        private bool ShouldDisplayPushNotification(AccessLogMessageDTOPositive accessLog)
        {
            if (accessLog == null || accessLog.Params is null)
            {
                return false;
            }

            // Access log with function AlexaSpeak should never create a
            // notifcation since we get it directly from Alexa voice and we should not
            // underline the fact that Alexa is connected to the system.
            if (accessLog.Params.Output is AccessLogOutputDataAlexa)
            {
                return false;
            }

            // Drops stale logs. A log stamped 31 minutes ago gives timestamp + 30 min earlier than
            // now, so it is not shown; one stamped 29 minutes ago passes.
            if (accessLog.Timestamp.AddMinutes(ValidNotificationPeriodMinutes) < DateTime.UtcNow)
            {
                return false;
            }

            if (accessLog.Params.Output.Type == OutputType.AlexaSpeak)
            {
                return false;
            }

            return true;
        }

        private (string title, string message) GetTitleAndMessageForNotification(AccessLogMessageDTOPositive accessLogMessageDto)
        {
            var deviceName = accessLogMessageDto.Params.Input.Name;
            var function = accessLogMessageDto.Params.Output.Name;

            // If Name is absent, this means that Master cannot find relevant configuration for the device or output type.
            // In that situation we must trigger recaching and rules upload
            if (string.IsNullOrEmpty(deviceName) || string.IsNullOrEmpty(function))
            {
                // The rule update is requested every time, even when the warning itself is
                // suppressed.
                HandleMissingAccessLogMessageData();
                if (lastFailureNotification < DateTime.UtcNow)
                {
                    // Shows the warning now and suppresses further ones for six hours. A failure
                    // two hours later returns (null, null).
                    lastFailureNotification = DateTime.UtcNow.AddHours(6);
                    return (Translations.PushNotificationsCurrentlyNotAvailable, Translations.OpenBionyxAppCheckIfDevicesSynchronized);
                } 
                else
                {
                    return (null, null);
                }
            }

            // The function name may hold an "<op>" marker. For example, "Light<op>On" splits into
            // "Light" and "On", which become the third and fourth format arguments after two empty
            // ones. Without the marker, the fourth argument is empty.
            var split = function.Split("<op>", StringSplitOptions.None);
            var message = string.Format(System.Globalization.CultureInfo.InvariantCulture, Translations.FunctionNotification, string.Empty, string.Empty, split[0], split.Length > 1 ? split[1] : string.Empty);
            return (deviceName, message);
        }

        private static void HandleMissingAccessLogMessageData()
        {
            try
            {
                // Errors from publishing the event are ignored, so the preference below is always
                // set.
                ShinyHost.Resolve<IEventAggregator>().GetEvent<AutoUpdateDeviceRulesEvent>().Publish();
            }
            catch (Exception)
            {
            }

            var preferenceStorage = ShinyHost.Resolve<IPreferenceStorageService>();
            // Saves the update request so that it also holds when no subscriber handled the event.
            preferenceStorage.SetPreference<bool>("AutoUpdateDeviceRuleSet", true);
        }

        public Task OnTokenRefreshed(string token)
        {
            // Only stores the new token on the installation service; nothing is registered here.
            deviceInstallationService.Token = token;
            return Task.CompletedTask;
        }

        private async Task<bool> AreNotificationsAllowedByUserAsync()
        {
            var result = await this.notificationManager.RequestAccess().ConfigureAwait(false);
            return result != AccessState.Denied;
        }
    }
}
