/*
 * Payload key names for encrypted log notifications. Unlike most sibling classes, Title here has
 * no {0} slot, but Message does.
 */
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    [ExcludeFromCodeCoverage] 
    public static class EncryptedLogNotificationTemplateKeys
    {
        public const string Title = "title";
        public const string Message = "message_{0}";
        /// <summary>
        /// The key text is notificationTyp, unlike NotificationTemplateKeys.NotificationType.
        /// </summary>
        public const string Category = "notificationTyp";
        public const string SystemId = "systemId";
        public const string DeviceId = "deviceId";
        public const string LogId = "logId";
    }
}
