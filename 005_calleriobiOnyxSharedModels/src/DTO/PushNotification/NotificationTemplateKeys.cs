/*
 * Keys shared by notifications; SilentPayloadJson has the same text as
 * SilentFunctionNotificationTemplateKeys.EncryptedPropertiesJson.
 */
namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public static class NotificationTemplateKeys
    {
        public const string SystemId = "systemId";
        public const string NotificationType = "notificationType";
        public const string SilentPayloadJson = "silentPayloadJson";
        public const string SilentExpressionTag = "silent";
    }
}
