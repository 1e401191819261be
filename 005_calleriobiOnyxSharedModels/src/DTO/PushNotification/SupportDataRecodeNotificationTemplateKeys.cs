/*
 * Payload key names for support data notifications; Title and Message carry {0} slots, and the
 * remaining keys are plain.
 */
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public static class SupportDataRecodeNotificationTemplateKeys
    {
        public const string Title = "title_{0}";
        public const string Message = "message_{0}";
        public const string EventDtUtc = "eventDtUtc";
        public const string SystemId = "systemId";
        public const string DataType = "dataType";
        public const string ExtraData = "extraData";
    }
}
