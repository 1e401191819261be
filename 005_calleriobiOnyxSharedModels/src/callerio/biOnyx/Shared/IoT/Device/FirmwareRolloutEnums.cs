namespace callerio.biOnyx.Shared.IoT.Device
{
    /// <summary>
    /// How a device gets a firmware update.
    /// </summary>
    public enum DeviceUpdateMethod
    {
        Undefined = 0,
        None = 1,
        Cloud = 2,
        Ble = 3,
    }

    /// <summary>
    /// Outcome of resolving the firmware rollout for a device (or combination of devices).
    /// </summary>
    public enum FwRolloutResult
    {
        Success = 0,
        IntermediateCombiUpdateFp = 1,
        IntermediateCombiUpdateCt = 2,
        InternalError = 99,
    }
}
