namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// Selects which service family a scan filters for.
    /// </summary>
    public enum BleServiceType
    {
        Onboarding,
        ChangeWifi,
        LocalMode,
        ChangeLmDevice,

        /// <summary>
        /// Scans without a service filter, so a device in any state is found by its serial.
        /// </summary>
        EmergencyUpdate,

        Wifi = ChangeWifi,

        /// <summary>
        /// A known local-mode device.
        /// </summary>
        Reconnect = LocalMode,
        Invitation = LocalMode,
        ConnectBionyx = LocalMode,

        /// <summary>
        /// Any new or local-mode device.
        /// </summary>
        Local = ChangeLmDevice
    }
}
