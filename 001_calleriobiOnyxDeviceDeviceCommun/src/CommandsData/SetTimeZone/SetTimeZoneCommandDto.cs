/*
 * Sends "setTimeZone" with Params under "params", whose only field is the "tz" string.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetTimeZone;

internal sealed class SetTimeZoneCommandDto : BaseCommandDto
{
    public override string Method => "setTimeZone";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
