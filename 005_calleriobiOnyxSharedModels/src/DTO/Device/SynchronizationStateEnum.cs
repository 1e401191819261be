
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    /// <summary>
    ///     State, used to display Devices which are not yet synchronized with the cloud
    /// </summary>
    [TypewriterEnabled]
    public enum SynchronizationStateEnum
    {
        /// <summary>
        /// None at zero is separate from Synchronized at one, so an unset value is never read as
        /// synchronized.
        /// </summary>
        None = 0,

        Synchronized = 1,
        NotSynchronized = 2,
        SynchronizationInProgress = 3,
        SynchronizationFailed = 4,
        Synchronizing = SynchronizationInProgress,
    }
}
