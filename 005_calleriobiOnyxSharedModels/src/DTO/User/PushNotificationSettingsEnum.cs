
/*
 * Activate is 0, so the default means push is on; Off and NoPushNotification equal Deactivate.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public enum PushNotificationSettingsEnum
    {
        Activate = 0,
        Deactivate = 10,
        AllPushNotification = Activate,
        NoPushNotification = Deactivate,
        Off = Deactivate,
    }
}
