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
        ChangeLmDevice
    }
}
