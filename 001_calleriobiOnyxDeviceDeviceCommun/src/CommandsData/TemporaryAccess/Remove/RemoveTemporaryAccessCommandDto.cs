/*
 * Sends "removeTemporaryAccess" with a Params object written under the JSON key "params".
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.TemporaryAccess.Remove;

public class RemoveTemporaryAccessCommandDto : BaseCommandDto
{
    public override string Method => "removeTemporaryAccess";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
