
/*
 * Recovery request lifecycle in tens, from Requested to Cancelled; Unknown 0 is the default.
 */
namespace callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery
{
    [TypewriterEnabled]
    public enum KeyRecoveryStatusEnum
    {
        Unknown = 0,

        Requested = 10,
        Responded = 20,
        Completed = 30,
        Cancelled = 40,
    }
}
