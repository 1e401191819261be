/*
 * Sends "getSerialNumber" with Params written under "params", carrying the integer "prodSnTyp".
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSerialNumber;

internal sealed class GetSerialNumberCommandDto : BaseCommandDto
{
    public override string Method => "getSerialNumber";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
