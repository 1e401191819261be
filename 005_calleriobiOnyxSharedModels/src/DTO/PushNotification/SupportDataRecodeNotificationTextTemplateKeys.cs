/*
 * Dotted text keys for the support notification; the title key is the message key plus Title.
 */
namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public static class SupportDataRecodeNotificationTextTemplateKeys
    {
        public const string NotificationTitleKey = "Support.SupportAccessNotificationTitle";

        public const string NotificationMessageKey = "Support.SupportAccessNotification"; 
    }
}
