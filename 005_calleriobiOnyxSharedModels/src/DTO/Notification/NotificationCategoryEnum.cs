/*
 * Notification categories in tens from 10 to 70, with UnKnown 0 as the default. The remaining
 * names alias these, e.g. KeyRecovery and KeyRecoveryRequest both equal
 * SystemKeyRestoreNotification, and AccessLog equals EncryptedAccessNotification. Switching on an
 * alias therefore hits the base case.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Notification
{
    public enum NotificationCategoryEnum
    {
        UnKnown = 0,
        AccessNotification = 10,
        DeviceUpdateNotification = 20,
        WifiChangedNotification = 30,
        EncryptedAccessNotification = 40,
        SupportDataRecodeNotification = 50,
        InvitationNotification = 60,
        SystemKeyRestoreNotification = 70,
        AccessLog = EncryptedAccessNotification,
        DirectInformation = AccessNotification,
        Invitation = InvitationNotification,
        KeyRecovery = SystemKeyRestoreNotification,
        KeyRecoveryRequest = SystemKeyRestoreNotification,
        Support = SupportDataRecodeNotification,
        SupportResponse = SupportDataRecodeNotification,
        UserKeyInvitation = InvitationNotification,
        WlanNotification = WifiChangedNotification,
    }
}
