/*
 * Carries one settable string, IoTHubDeviceId, with no validation or default.
 */
namespace callerio.biOnyx.Mobile.Core.DeviceCommunication
{
    public class DeviceProvisioningResult
    {
        public string IoTHubDeviceId { get; set; }
    }
}
