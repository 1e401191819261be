/*
 * Payload keys plus dotted text keys for system key recovery notifications.
 */
namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public static class KeyRecoveryNotificationTemplateKeys
    {
        /// <summary>
        /// Title and Message contain a {0} slot filled by string.Format; SystemId, RequestId and
        /// the dotted keys have none.
        /// </summary>
        public const string Title = "title_{0}";
        public const string Message = "message_{0}";
        public const string SystemId = "systemId";
        public const string RequestId = "requestId";

        public const string SystemKeyRecoveryTitleKey = "SystemKeyRecovery.Title";

        public const string SystemKeyRecoveryNotificationKey = "SystemKeyRecovery.Notification";
    }
}
