
/*
 * IoT link state in tens; Unknown 0 is the default value.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum DeviceIotConnectionStatus
    {
        Unknown = 0,
        Connected = 10,
        Disconnected = 20
    }
}
