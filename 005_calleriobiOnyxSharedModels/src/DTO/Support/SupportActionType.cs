/*
 * Support actions 0 to 3; CollectBiometricData is 0, the default.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    public enum SupportActionType
    {
        CollectBiometricData = 0,
        SetRotationAndFlip = 1,
        CollectAppLogs = 2,
        SendAppLogs = 3
    }
}
