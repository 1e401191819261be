namespace callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing
{
    public enum ApReplicationState
    {
        /// <summary>
        /// Zero is Invalid here, not Unknown, so a default value is never treated as a known state.
        /// </summary>
        Invalid = 0,
        Unknown = 1, // for "should not happen" fallback, since we have to cast 0 -> 1
        Synchronized = 2,
        OutOfSync = 3,

        // Attention, lexicographical order change since synchronized is implied
        SynchronizedAndSomeUnrecoverableErrors = 4,
        OutOfSyncAndSomeUnrecoverableErrors = 5,
    }
}
