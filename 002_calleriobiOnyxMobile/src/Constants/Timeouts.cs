namespace callerio.biOnyx.Mobile.Constants
{
    public static class Timeouts
    {
        // Experience shows that a ble scan of only 5 seconds is not sufficient to find all devices in the vicinity.
        // For this reason, the scan is now increased to 10 seconds so that all devices are found.
        public static readonly int BleScanTimeout = 10000;
    }
}
