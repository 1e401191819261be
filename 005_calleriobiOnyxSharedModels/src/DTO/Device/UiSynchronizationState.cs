/*
 * UI sync states; no member takes 4, and ActionInProgress and Synchronizing both equal
 * SynchronizationInProgress (2).
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public enum UiSynchronizationState
    {
        None = 0,
        NotVisible = 1,
        SynchronizationInProgress = 2,
        NotSynchronized = 3,
        ActionInProgress = SynchronizationInProgress,
        Error = 5,
        FailedRetryAllowed = 6,
        SessionExpired = 7,
        Synchronizing = SynchronizationInProgress,
    }
}
