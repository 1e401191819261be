/*
 * Reads support data from notification properties. The extraData value is decoded from Base64 to
 * UTF-8 JSON and deserialized into one of two request types. The dataType value is compared with
 * fixed names to classify the notification, and those comparisons are ordinal, so case must match
 * exactly.
 */
using System;
using System.Text;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.Support;
using Newtonsoft.Json;

namespace callerio.biOnyx.Mobile.Core.Support
{
    public static class NotificationOverviewDtoExtensions
    {
        public static SupportDataRecodeNotificationRequestDto DecodeFromNotification(this NotificationOverviewDTO dto)
        {
            // A missing extraData key gives null, as does any failure below, such as invalid
            // Base64 or malformed JSON; JSON text of null also yields null.
            if (!dto.Properties.TryGetValue("extraData", out var extraData))
            {
                return null;
            }
            try
            {
                var data = System.Convert.FromBase64String(extraData);
                var decodedString = Encoding.UTF8.GetString(data);
                return JsonConvert.DeserializeObject<SupportDataRecodeNotificationRequestDto>(decodedString);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static SupportActionCmtNotificationRequestDto DecodeFromActionNotification(this NotificationOverviewDTO dto)
        {
            // Uses the same decoding as DecodeFromNotification with a different target type, so
            // the same extraData can be read as either request.
            if (!dto.Properties.TryGetValue("extraData", out var extraData))
            {
                return null;
            }

            try
            {
                var data = System.Convert.FromBase64String(extraData);
                var decodedString = Encoding.UTF8.GetString(data);
                return JsonConvert.DeserializeObject<SupportActionCmtNotificationRequestDto>(decodedString);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsCollectBiometricDataNotification(this NotificationOverviewDTO dto)
        {
            // A missing dataType key counts as false, not as an error.
            return dto.Properties.TryGetValue("dataType", out var dataType) &&
                   dataType.Equals("CollectBiometricData", StringComparison.Ordinal);
        }

        public static bool IsSensorRotationAndFlipNotification(this NotificationOverviewDTO dto)
        {
            return dto.Properties.TryGetValue("dataType", out var dataType) &&
                   dataType.Equals("SetRotationAndFlip", StringComparison.Ordinal);
        }

        public static bool IsCollectAppLogsNotification(this NotificationOverviewDTO dto)
        {
            // As with the checks above, any other dataType value, including differently cased
            // text, yields false.
            return dto.Properties.TryGetValue("dataType", out var dataType) && dataType.Equals("CollectAppLogs", StringComparison.Ordinal);
        }

        public static bool IsSendAppLogsNotification(this NotificationOverviewDTO dto)
        {
            return dto.Properties.TryGetValue("dataType", out var dataType) && dataType.Equals("SendAppLogs", StringComparison.Ordinal);
        }
    }
}
