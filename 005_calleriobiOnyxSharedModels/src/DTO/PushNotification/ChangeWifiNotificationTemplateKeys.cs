/*
 * Payload key names for the Wi-Fi change notification; SystemId and DeviceName reuse the same text
 * as other key classes.
 */
namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public static class ChangeWifiNotificationTemplateKeys
    {
        public const string DeviceName = "devName";
        public const string EventDtUtc = "eventDtUtc";
        public const string ChangeStatus = "changeStatus";
        public const string Ssid = "ssid";
        public const string SystemId = "systemId";
    }
}
