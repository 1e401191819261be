namespace callerio.biOnyx.Shared.Models.Device
{
    public enum DeviceUnitType
    {
        /// <summary>
        /// Zero is Unknown.
        /// </summary>
        Unknown = 0,
        Acquisition = 10,
        Controller = 20
    }
}
