/*
 * Reasons a sync can't recover; Unknown is 0, the default value.
 */
namespace callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing
{
    public enum UnrecoverableSyncReason
    {
        Unknown = 0,
        SvrNotStoredForeign = 1,
        SvrNotStoredNoApList = 2,
        IncompatibleFpAp = 3,
        Untranscoded = 4
    }
}
