/*
 * Sharing outcomes; Success is 0, and NoTemplatesFound aliases NoApIdsInCloud (2).
 */
namespace callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing
{
    public enum ApSharingResult
    {
        Success = 0,
        SuccessMissingEntries = 1,
        NoApIdsInCloud = 2,
        OwnerSystemNotOnboarded = 3,
        NoTemplatesFound = NoApIdsInCloud,
    }
}
