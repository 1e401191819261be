/*
 * Sends "getProvisioningDevice" with a Params object written under the JSON key "params", which
 * carries the "provTyp" integer.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProvisioningDevice;

internal sealed class GetProvisioningDeviceCommandDto : BaseCommandDto
{
    public override string Method => "getProvisioningDevice";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
