/*
 * Sends "setDeviceInfo" with Params under "params", carrying the five production device integers.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetDeviceInfo;

internal sealed class SetDeviceInfoCommandDto : BaseCommandDto
{
    public override string Method => "setDeviceInfo";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
