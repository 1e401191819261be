namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// DeviceScanArgs.
    /// </summary>
    public class DeviceScanArgs
    {
        /// <summary>
        /// UUIDs service list to filter.
        /// </summary>
        public string[] Uuids { get; set; }
    }
}
