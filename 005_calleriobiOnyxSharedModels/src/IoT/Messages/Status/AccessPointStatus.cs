namespace callerio.biOnyx.Shared.Models.IoT.Messages.Status
{
    /// <summary>
    /// Status of an access point, from the status of its devices.
    /// </summary>
    public enum AccessPointStatus
    {
        None = 0,
        Online = 10,
        Offline = 20,
        PartiallyOnline = 30,
        Error = 40,
        EmergencyRelease = 50,
        Releasing = 60,
    }
}
