/*
 * Update notification kinds; UpdateFailed and UpdateSuccessful alias UpdateDoneError (3) and
 * UpdateDoneSuccess (2).
 */
namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public enum DeviceUpdateNotificationType
    {
        None = 0,
        UpdateAvailable = 1,
        UpdateDoneSuccess = 2,
        UpdateDoneError = 3,
        UpdateFailed = UpdateDoneError,
        UpdateSuccessful = UpdateDoneSuccess,
    }
}
