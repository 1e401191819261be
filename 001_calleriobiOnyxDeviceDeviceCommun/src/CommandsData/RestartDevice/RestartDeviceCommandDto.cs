/*
 * Sends "restartDevice" with Params under "params", whose only field is the "devid" device id.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.RestartDevice;

internal sealed class RestartDeviceCommandDto : BaseCommandDto
{
    public override string Method => "restartDevice";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
