
/*
 * Status values in tens up to 60, plus Blocked 61, BlockedDueToMissingEmergencyUser 62 and
 * NoConnection 66. The other names alias these, e.g. UpdateAvailable equals UpdatePending (40).
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum DeviceSystemStatus
    {
        Unknown = 0,

        Active = 10,

        Updating = 20,

        Standby = 30,

        UpdatePending = 40,

        UpdateRequired = 50,

        ResetRequired = 60,
        Blocked = 61,
        BlockedDueToMissingEmergencyUser = 62,
        BlockingUpdateInProgress = UpdateRequired,
        DeviceReset_Required = ResetRequired,
        HasUpdate = UpdatePending,
        NoConnection = 66,
        Ok = Active,
        PeriodicUpdateInProgress = Updating,
        UpdateAvailable = UpdatePending,
    }
}
