/*
 * Sync outcome; Success is 0, so a defaulted value reads as success.
 */
namespace callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing
{
    public enum ApSyncState
    {
        Success = 0,
        Failure = 1,
        FailureWithIncompatibleFpAp = 2,
    }
}
