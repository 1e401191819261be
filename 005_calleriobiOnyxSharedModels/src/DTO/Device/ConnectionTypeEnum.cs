
/*
 * Connection kinds in tens; Bluetooth and NoConnection equal None (30), while Online (32) is a
 * separate value.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum ConnectionTypeEnum
    {
        Unknown = 0,

        Wifi = 10,
        Lan = 20,
        None = 30,
        LAN = Lan,
        NoConnection = None,
        Online = 32,
        WLAN = Wifi,
        WifiSetup = Wifi,
        Bluetooth = None,
    }
}
