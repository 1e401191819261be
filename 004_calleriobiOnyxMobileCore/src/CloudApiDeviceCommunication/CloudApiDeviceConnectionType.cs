/*
 * Cloud2DeviceMessage is an alias with the same value as Cloud2Device (0); DirectMethod is 1.
 */
namespace callerio.biOnyx.Mobile.Core.CloudApiDeviceCommunication
{
    public enum CloudApiDeviceConnectionType
    {
        Cloud2Device,
        Cloud2DeviceMessage = Cloud2Device,
        DirectMethod,
    }
}
