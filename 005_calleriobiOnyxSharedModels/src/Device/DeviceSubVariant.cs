/*
 * Sub-variant in tens; Unknown 0 is the default, and Default itself is 10.
 */
namespace callerio.biOnyx.Shared.Models.Device
{
    public enum DeviceSubVariant
    {
        Unknown = 0,
        Default = 10,
        ChargeablePlusMode = 20
    }
}
