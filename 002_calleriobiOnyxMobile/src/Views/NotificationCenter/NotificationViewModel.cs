/*
 * Wraps one notification DTO for display, working out an icon subtype once when it is built and
 * rebuilding the display text each time Message is read. Both paths branch on the notification's
 * category and read string entries from its Properties map, preferring a title keyed by the
 * current UI language ("title_xx") over the plain "title". Access and device-update texts are
 * checked first; when required keys are missing, the text becomes a diagnostic string of id,
 * numeric category and timestamp. Because Message is rebuilt on every read, it follows the UI
 * culture at that moment, while NotificationType keeps the culture seen at construction.
 */
using System;
using System.Globalization;
using System.Linq;
using callerio.biOnyx.Shared.Helpers.HelperTypes;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.PushNotification;
using callerio.biOnyx.Shared.Models.IoT.Messages.Status;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.NotificationCenter
{
    public class NotificationViewModel : BindableBase
    {
        private const string FallbackLangCode = "en";
        /// <summary>
        /// Evaluates to "message_en"; access messages fall back to this key when the
        /// current-language message key is absent.
        /// </summary>
        private static readonly string FallBackMessageKey = string.Format(@"message_{0}", FallbackLangCode);
        public NotificationOverviewDTO Notification { get; }

        public string Message
        {
            // Nothing is cached and no change notification is raised, so every binding read runs
            // the whole category switch and its validation again.
            get { return FormatMessage(); }
        }

        public NotificationSubType NotificationType { get; }

        public DateTime NotificationLocalTimeStamp
        {
            // Converted on every read; a timestamp of Unspecified kind is treated as UTC by
            // ToLocalTime, and one already of Local kind is returned unchanged.
            get { return Notification.Timestamp.ToLocalTime(); }
        }

        public NotificationViewModel(NotificationOverviewDTO notification)
        {
            // The null check must come before the next line, because GetNotificationIconType reads
            // Notification's category and properties.
            Notification = notification ?? throw new ArgumentNullException(nameof(notification));
            NotificationType = GetNotificationIconType();
        }

        /// <summary>
        /// Maps category plus properties to an icon subtype; an absent or unparsable property in
        /// the access and update branches yields None instead of an exception.
        /// </summary>
        private NotificationSubType GetNotificationIconType()
        {
            switch (Notification.Category)
            {
                case NotificationCategoryEnum.AccessNotification:
                    // An access entry without "triggerTyp", or with a value that does not parse,
                    // falls back to None.
                    if (!Notification.Properties.TryGetValue("triggerTyp", out var triggerTyp) ||
                        !Enum.TryParse(triggerTyp, out FunctionTriggerSourceType triggerSourceType))
                        return NotificationSubType.None;
                    switch (triggerSourceType)
                    {
                        case FunctionTriggerSourceType.User:
                            return NotificationSubType.FunctionTriggeredByUserOrAdmin;
                        case FunctionTriggerSourceType.Finger:
                            return NotificationSubType.FunctionTriggeredByFinger;
                        case FunctionTriggerSourceType.Mobile:
                            return NotificationSubType.FunctionTriggeredBySmartphone;
                        case FunctionTriggerSourceType.Ble:
                            return NotificationSubType.FunctionTriggeredByBleFob;
                        case FunctionTriggerSourceType.Rfid:
                            return NotificationSubType.FunctionTriggeredByRfid;
                        case FunctionTriggerSourceType.DigitalInput:
                            return NotificationSubType.FunctionTriggeredByDigitalInput;
                        case FunctionTriggerSourceType.SmartHomeServer:
                            return NotificationSubType.SmartHomeConnection;
                        default:
                            return NotificationSubType.None;
                    }
                case NotificationCategoryEnum.DeviceUpdateNotification:
                    // With a German UI culture the key is "title_de"; only if that is absent is
                    // "title" used. The value is parsed as an enum name such as "UpdateAvailable",
                    // matched case-sensitively.
                    var isNewVersion = Notification.Properties.TryGetValue($@"title_{CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}", out var title);
                    if (!isNewVersion)
                    {
                        Notification.Properties.TryGetValue("title", out title);
                    }
                    // When neither title key exists, title stays null, TryParse fails and the
                    // result is None.
                    if (!Enum.TryParse(title, out DeviceUpdateNotificationType deviceUpdateNotificationType))
                        return NotificationSubType.None;
                    switch (deviceUpdateNotificationType)
                    {
                        case DeviceUpdateNotificationType.UpdateAvailable:
                            return NotificationSubType.DeviceUpdateAvailable;
                        case DeviceUpdateNotificationType.UpdateFailed:
                            return NotificationSubType.DeviceUpdateDoneFailure;
                        case DeviceUpdateNotificationType.UpdateSuccessful:
                            return NotificationSubType.DeviceUpdateDoneSuccess;
                        default:
                            return NotificationSubType.None;
                    }
                case NotificationCategoryEnum.WlanNotification:
                    // Indexing rather than TryGetValue means this branch requires a "changeStatus"
                    // entry to be present.
                    if (!Enum.TryParse(Notification.Properties["changeStatus"], out WifiChangeStatus status))
                        return NotificationSubType.None;
                    // Every parsed status other than Success is shown with the error icon.
                    return status == WifiChangeStatus.Success
                        ? NotificationSubType.WifiChangedSuccess
                        : NotificationSubType.WifiChangedError;

                case NotificationCategoryEnum.SupportResponse:
                    return NotificationSubType.SupportDataRecodeNotification;
                case NotificationCategoryEnum.UserKeyInvitation:
                    return NotificationSubType.InvitationNotification;
                case NotificationCategoryEnum.KeyRecovery:
                    return NotificationSubType.KeyRecoveryRequest;
                default:
                    return NotificationSubType.None;
            }
        }

        /// <summary>
        /// Categories without a case here return an empty string.
        /// </summary>
        private string FormatMessage()
        {
            string message = string.Empty;
            switch (Notification.Category)
            {
                case NotificationCategoryEnum.AccessNotification:
                {
                    var langCode = $@"title_{CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}";
                    // Validation needs only one of these two keys to exist; it does not check that
                    // the title value is non-empty.
                    var titleKeysToCheck = new[] { "title", langCode };
                    var messageKey = GetTranslationMessageKey();
                    // Validation also needs a non-empty message under the current-language key or
                    // "message_en", plus a "triggerTyp" key.
                    if (!ValidateAccessNotificationProperties(titleKeysToCheck, messageKey, "triggerTyp", out var errorMsg))
                    {
                        message = errorMsg;
                        break;
                    }
                    var isNewVersion = Notification.Properties.TryGetValue(langCode, out var translation);
                    if (!isNewVersion)
                    {
                        Notification.Properties.TryGetValue("title", out translation);
                    }
                    // Example: "title_fr" = "Porte" and "message_fr" = "ouverte" give "Porte
                    // ouverte"; if "message_fr" is missing, the "message_en" text is appended
                    // instead.
                    message = $@"{translation} {GetAccessNotificationMessage(messageKey)}";
                    break;
                }
                case NotificationCategoryEnum.DeviceUpdateNotification:
                {
                    // Each of these five keys must exist with a non-empty value, and at least one
                    // title key must exist.
                    var necessaryOtherKeys = new[] { "devName", "curVer", "desVer", "systemId", "eventDtUtc" };
                    var necessaryTitleKeys = new[] { "title", $@"title_{CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}" };
                    if (!ValidateDeviceUpdateNotificationProperties(necessaryTitleKeys, necessaryOtherKeys, out var errorMsg))
                    {
                        message = errorMsg;
                        break;
                    }
                    message = CreateDeviceUpdateNotificationMessage();
                    break;
                }
                case NotificationCategoryEnum.WlanNotification:
                {
                    message = CreateWlanChangedNotificationMessage();
                    break;
                }
                case NotificationCategoryEnum.SupportResponse:
                {
                    message = CreateSupportDataRequestNotificationMessage();
                    break;
                }
                case NotificationCategoryEnum.UserKeyInvitation:
                {
                    // Unlike access notifications, invitation and key-recovery texts have no
                    // English fallback, so a missing current-language message yields an empty
                    // string.
                    message = CreateInvitationNotificationMessage(GetTranslationMessageKey());                 
                    break;
                }
                case NotificationCategoryEnum.KeyRecovery:
                {
                    message = CreateInvitationNotificationMessage(GetTranslationMessageKey());
                    break;
                }
            }

            return message;
        }

        private string CreateInvitationNotificationMessage(string messageKey)
        {
            if (Notification.Properties.TryGetValue(messageKey, out var message))
            {
                return message;
            }            
            return string.Empty;
        }

        private string GetAccessNotificationMessage(string messageKey)
        {
            var message = string.Empty;
            // Lookup order is current language, then "message_en", then empty string.
            if (Notification.Properties.ContainsKey(messageKey))
            {
                message = Notification.Properties[messageKey];
            }
            else if (Notification.Properties.ContainsKey(FallBackMessageKey))
            {
                message = Notification.Properties[FallBackMessageKey];
            }
            return message;
        }

        private bool ValidateAccessNotificationProperties(string[] titleKeysToCheck, string messageKey, string triggerKey, out string errorMsg)
        {
            errorMsg = null;
            // The title and trigger checks test key presence only; only the message text must be
            // non-empty.
            var valid = Notification.Properties.Keys.Any(key => titleKeysToCheck.Contains(key)) &&
                        !string.IsNullOrEmpty(GetAccessNotificationMessage(messageKey)) &&
                        Notification.Properties.ContainsKey(triggerKey);
            if (!valid)
            {
                // The category is cast to its integer value, giving text such as "id[42]
                // Category[3] TimeStamp[...]", with the timestamp formatted in the current
                // culture.
                errorMsg = $@"id[{Notification.Id}] Category[{(int)Notification.Category}] TimeStamp[{Notification.Timestamp}]";
            }

            return valid;
        }

        private bool ValidateDeviceUpdateNotificationProperties(string[] titleKeysToCheck, string[] otherKeysToCheck, out string error)
        {
            error = null;
            var isValid = true;
            // This assignment sets the starting value from the title check; the loop below can
            // only lower it to false.
            isValid = Notification.Properties.Keys.Any(x => titleKeysToCheck.Contains(x));
            foreach (var otherKey in otherKeysToCheck)
            {
                if (!Notification.Properties.ContainsKey(otherKey))
                {
                    isValid = false;
                    // Skips the indexer below, which needs the key to exist.
                    continue;
                }

                if (string.IsNullOrEmpty(Notification.Properties[otherKey]))
                {
                    isValid = false;
                }
            }

            if (!isValid)
            {
                error = $@"id[{Notification.Id}] Category[{(int)Notification.Category}] TimeStamp[{Notification.Timestamp}]";
            }

            return isValid;
        }

        private string CreateDeviceUpdateNotificationMessage()
        {
            var isNewVersion = Notification.Properties.TryGetValue($@"title_{CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}", out var title);
            if (!isNewVersion)
            {
                Notification.Properties.TryGetValue("title", out title);
            }

            // Validation only checked that a title key exists, so a title that is not an
            // update-type name still ends here with an empty message.
            if (!Enum.TryParse(title, out DeviceUpdateNotificationType notificationType))
                return string.Empty;

            var curVer = Notification.Properties["curVer"];
            var desVer = Notification.Properties["desVer"];
            var devName = Notification.Properties["devName"];
            var evtDtUtc = Notification.Properties["eventDtUtc"];
            // Parsed before the switch; the result only decides whether a time line is appended.
            var validationResponse = GetEventTimeLocalFromEvtDtUtc(evtDtUtc);
            string s;
            switch (notificationType)
            {
                case DeviceUpdateNotificationType.UpdateAvailable:
                    s = Core.Localization.Translations.DeviceUpdateAvailableTitle;
                    break;
                case DeviceUpdateNotificationType.UpdateFailed:
                    s = Core.Localization.Translations.DeviceUpdateDoneFailureTitle;
                    break;
                case DeviceUpdateNotificationType.UpdateSuccessful:
                    s = Core.Localization.Translations.DeviceUpdateDoneSuccessTitle;
                    break;
                default:
                    return string.Empty;
            }

            // Example output: "<title>\r\nGarage\r\n1.2 => 1.3", followed by "\r\n" and the local
            // event time only when the timestamp parsed.
            if (!validationResponse.Successful)
            {
                return $"{s}\r\n{devName}\r\n{curVer} => {desVer}";
            }
            
            return $"{s}\r\n{devName}\r\n{curVer} => {desVer}\r\n{validationResponse.Information}";
        }

        /// <summary>
        /// Indexes "changeStatus", "devName" and "ssid" directly, so all three entries must be
        /// present; an unparsable status yields an empty string.
        /// </summary>
        public string CreateWlanChangedNotificationMessage()
        {
            if (!Enum.TryParse(Notification.Properties["changeStatus"], out WifiChangeStatus status))
                return string.Empty;

            var name = Notification.Properties["devName"];
            var ssid = Notification.Properties["ssid"];
            var message = string.Empty;
            if (status == WifiChangeStatus.Success)
            {
                // On success, name and SSID are formatted even when empty; only the failure path
                // swaps in a generic text for empty values.
                message = string.Format(Core.Localization.Translations.WlanChangingSuccessMessage, name, ssid);
            }
            else
            {
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(ssid))
                {
                    return Core.Localization.Translations.WlanChangingFailedDefaultMessage;
                }
                message = string.Format(Core.Localization.Translations.WlanChangingFailedMessage, name, ssid);
            }

            return message;
        }

        private string CreateSupportDataRequestNotificationMessage()
        {
            return Core.Localization.Translations.SupportAccessDashboardMessage;
        }

        private string GetTranslationMessageKey()
        {
            // For an English UI culture this gives "message_en", the same as the fallback key.
            return $@"message_{CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}";
        }

        private ValidationResponse GetEventTimeLocalFromEvtDtUtc(string evtDtUtc)
        {
            var success = true;
            // TryParse uses the current culture; a string carrying "Z" or an offset comes back as
            // Local time, so the ToLocalTime call below leaves it unchanged.
            if (!DateTime.TryParse(evtDtUtc, out var eventTimeUtcConverted))
            {
                success = false;
            }

            // On a failed parse, Information holds the raw input, but the only caller ignores
            // Information when Successful is false.
            var eventTimeCorrectFormat = success ? eventTimeUtcConverted.ToLocalTime().ToString(CultureInfo.CurrentUICulture) : evtDtUtc;
            return new ValidationResponse { Information = eventTimeCorrectFormat, Successful = success };
        }
    }
}
