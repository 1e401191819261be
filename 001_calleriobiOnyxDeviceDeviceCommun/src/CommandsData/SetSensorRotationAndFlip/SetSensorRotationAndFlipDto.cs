/*
 * Sends "setSensorRotFlip" with Params under "params", whose only field is the integer
 * "imgRotFlip".
 */
using Newtonsoft.Json;

using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSensorRotationAndFlip;

public class SetSensorRotationAndFlipDto : BaseCommandDto
{
    public override string Method => "setSensorRotFlip";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
