/*
 * Holds the sentinel -1 that marks an invalid hardware version.
 */
namespace callerio.biOnyx.Shared.Models.Device
{
    public static class DeviceTypeInfoConstants
    {
        public const int InvalidHwVersion = -1;
    }
}
