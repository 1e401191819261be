/*
 * Three parallel key sets, for webhook delete, expiry and update notifications. Each set has a
 * NotificationType string, payload keys with {0} slots in Title and Message, and dotted text keys
 * for the title and the message.
 */
namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public static class FunctionWebhookDeleteNotification
    {
        /// <summary>
        /// The three NotificationType strings differ only in their last word, so each must be
        /// matched exactly.
        /// </summary>
        public const string NotificationType = "functionWebhookDelete";
    }

    /// <summary>
    /// The three TemplateKeys classes hold identical key text, so a payload built for one fits the
    /// others.
    /// </summary>
    public static class FunctionWebhookDeleteNotificationTemplateKeys
    {
        public const string Title = "title_{0}";
        public const string Message = "message_{0}";
        public const string SystemId = "systemId";
        /// <summary>
        /// IntegrationName occurs only in the webhook key classes, not in the other notification
        /// key classes.
        /// </summary>
        public const string IntegrationName = "integrationName";
    }

    public static class FunctionWebhookDeleteNotificationTextTemplateKeys
    {
        /// <summary>
        /// Each title key is its message key plus Title, under the FunctionWebhooks prefix.
        /// </summary>
        public const string NotificationTitleKey = "FunctionWebhooks.FunctionWebhookDeleteNotificationTitle";
        public const string NotificationMessageKey = "FunctionWebhooks.FunctionWebhookDeleteNotification";
    }

    public static class FunctionWebhookExpiryNotification
    {
        public const string NotificationType = "functionWebhookExpiry";
    }

    public static class FunctionWebhookExpiryNotificationTemplateKeys
    {
        public const string Title = "title_{0}";
        public const string Message = "message_{0}";
        public const string SystemId = "systemId";
        public const string IntegrationName = "integrationName";
    }

    public static class FunctionWebhookExpiryNotificationTextTemplateKeys
    {
        public const string NotificationTitleKey = "FunctionWebhooks.FunctionWebhookExpiryNotificationTitle";
        public const string NotificationMessageKey = "FunctionWebhooks.FunctionWebhookExpiryNotification";
    }

    public static class FunctionWebhookUpdateNotification
    {
        public const string NotificationType = "functionWebhookUpdate";
    }

    /// <summary>
    /// Same keys as the delete and expiry sets; changing one set alone breaks this match.
    /// </summary>
    public static class FunctionWebhookUpdateNotificationTemplateKeys
    {
        public const string Title = "title_{0}"; 
        public const string Message = "message_{0}";
        public const string SystemId = "systemId";
        public const string IntegrationName = "integrationName";
    }

    public static class FunctionWebhookUpdateNotificationTextTemplateKeys
    {
        public const string NotificationTitleKey = "FunctionWebhooks.FunctionWebhookUpdateNotificationTitle";
        public const string NotificationMessageKey = "FunctionWebhooks.FunctionWebhookUpdateNotification";
    }
}
