
/*
 * Features grouped by tens, e.g. Relay1, Relay2 and Relay8 at 30 to 32. The values are not flags,
 * so a device's features need a collection, not a bitwise OR.
 */
namespace callerio.biOnyx.Shared.Models.Device
{
    public enum DeviceFeatures
    {
        Unknown = 0,

        Fpc1020 = 10,
        Imd202  = 11,
        Fpc1024 = 12,
        Rfid    = 20,
        Keypad  = 21,
        Input1  = 22,
        Input2  = 23,
        Input8  = 24,
        Relay1  = 30,
        Relay2  = 31,
        Relay8  = 32,
        Wifi    = 40,
        Ble     = 41,
        Rs485   = 42,
        Rs232   = 43,
        Led     = 50,
        Buzzer  = 51,
        Display = 52,
        Rtc     = 60
    }
}
