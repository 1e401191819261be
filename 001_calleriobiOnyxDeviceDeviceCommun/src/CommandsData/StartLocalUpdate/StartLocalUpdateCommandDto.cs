/*
 * Sends "startLocalUpdate" with Params under "params", carrying header, upvers and the maximum
 * chunk size.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartLocalUpdate;

internal sealed class StartLocalUpdateCommandDto : BaseCommandDto
{
    public override string Method => "startLocalUpdate";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
