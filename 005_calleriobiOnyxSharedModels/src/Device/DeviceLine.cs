/*
 * Device lines in tens up to Gateway 50, then four more packed at 51 to 54.
 */
namespace callerio.biOnyx.Shared.Models.Device
{
    public enum DeviceLine
    {
        Unknown = 0,
        Dline = 10,
        Xline = 20,
        Sline = 30,
        Modules = 40,
        Gateway = 50,
        DeviceLineBeemEssential = 51,
        DeviceLineBeemLite = 52,
        DeviceLineBeemProfessional = 53,
        DeviceLineNfc = 54,
    }
}
