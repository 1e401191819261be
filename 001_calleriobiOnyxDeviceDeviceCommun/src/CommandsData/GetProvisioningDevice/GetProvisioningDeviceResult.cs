/*
 * Maps the JSON key "provId" onto ProvisioningId, which stays null when the key is absent.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProvisioningDevice;

public class GetProvisioningDeviceResult
{
    [JsonProperty("provId")]
    public string? ProvisioningId { get; set; }
}
