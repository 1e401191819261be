/*
 * Sends "setSerialNumber" with Params under "params", carrying the "prodSn" string and the
 * "prodSnTyp" integer.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSerialNumber;

internal sealed class SetSerialNumberCommandDto : BaseCommandDto
{
    public override string Method => "setSerialNumber";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
