/*
 * Payload keys for silent function notifications, excluded from coverage; the nested class holds
 * title and message keys with a {0} slot.
 */
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    [ExcludeFromCodeCoverage]
    public static class SilentFunctionNotificationTemplateKeys
    {
        public const string SystemId = "systemId";
        public const string TriggerType = "triggerTyp";
        /// <summary>
        /// Uses the silentPayloadJson key, the same text as
        /// NotificationTemplateKeys.SilentPayloadJson.
        /// </summary>
        public const string EncryptedPropertiesJson = "silentPayloadJson";
        public static class EncryptedProperties
        {
            public const string Title = "title_{0}";
            public const string Message = "message_{0}";
        }
    }
}
