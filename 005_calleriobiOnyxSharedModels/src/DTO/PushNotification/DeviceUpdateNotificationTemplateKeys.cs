/*
 * Payload key names for device update notifications, excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    [ExcludeFromCodeCoverage] 
    public static class DeviceUpdateNotificationTemplateKeys
    {
        /// <summary>
        /// {0} is a composite-format slot, so string.Format(Title, x) yields title_x; Title_Legacy
        /// has no slot.
        /// </summary>
        public const string Title = "title_{0}";
        public const string Title_Legacy = "title";
        public const string DeviceName = "devName";
        public const string CurrentVersion = "curVer";
        public const string DesiredVersion = "desVer";
        public const string SystemId = "systemId";
        public const string EventDtUtc = "eventDtUtc";
    }
}
