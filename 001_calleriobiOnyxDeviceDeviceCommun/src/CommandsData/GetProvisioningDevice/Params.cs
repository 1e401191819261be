/*
 * Defines the two provisioning type codes, 10 and 20, and writes the chosen one under the JSON key
 * "provTyp".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProvisioningDevice;

internal sealed class Params
{
    public const int ProvisioningDeviceController = 10;
    public const int ProvisioningDeviceFingerprint = 20;

    [JsonProperty("provTyp")]
    public int ProvType { get; set; }
}
