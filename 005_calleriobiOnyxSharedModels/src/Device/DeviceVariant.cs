/*
 * Variants in tens; the lowercase fingerprint alias repeats value 40 rather than adding a new one.
 */
namespace callerio.biOnyx.Shared.Models.Device
{
    public enum DeviceVariant
    {
        Unknown = 0,
        Callerio = 10,
        Garronor = 20,
        Ralvanix = 30,
        Torredex = 40,
        Soltera = 50,
        torredexFingerprint = Torredex,

    }
}
