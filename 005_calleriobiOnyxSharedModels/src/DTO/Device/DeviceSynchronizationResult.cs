namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    /// <summary>
    /// How a synchronization of the cloud state to a device ended.
    /// </summary>
    public enum DeviceSynchronizationResult
    {
        Unknown = 0,

        /// <summary>The device now holds the cloud state.</summary>
        Synchronized = 1,

        /// <summary>The device already held the cloud state; nothing was sent.</summary>
        AlreadySynchronized = 2,

        /// <summary>The device could not be reached or rejected the state.</summary>
        Failed = 3,

        /// <summary>The device has to be reset before it can be synchronized again.</summary>
        ResetRequired = 4,
    }
}
