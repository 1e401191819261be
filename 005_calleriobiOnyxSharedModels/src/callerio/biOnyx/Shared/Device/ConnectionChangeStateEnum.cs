namespace callerio.biOnyx.Shared.Device
{
    /// <summary>
    /// Whether a device can be (re)connected: new, connectable or locked by another system.
    /// </summary>
    public enum ConnectionChangeStateEnum
    {
        Undefined = 0,
        New = 1,
        Connectable = 2,
        Locked = 3,
    }
}
