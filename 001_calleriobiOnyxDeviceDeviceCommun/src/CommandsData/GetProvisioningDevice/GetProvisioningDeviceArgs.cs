/*
 * Builds arguments for a provisioning-device request: CreateForFingerprint sets ProvType to 20 and
 * CreateForController sets it to 10, copied from the constants on Params.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProvisioningDevice;

public class GetProvisioningDeviceArgs
{
    public int ProvType { get; set; }

    public static GetProvisioningDeviceArgs CreateForFingerprint()
    {
        return new GetProvisioningDeviceArgs { ProvType = Params.ProvisioningDeviceFingerprint };
    }

    public static GetProvisioningDeviceArgs CreateForController()
    {
        return new GetProvisioningDeviceArgs { ProvType = Params.ProvisioningDeviceController };
    }
}
