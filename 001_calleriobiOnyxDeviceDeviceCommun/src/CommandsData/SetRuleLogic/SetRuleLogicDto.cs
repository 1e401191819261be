/*
 * Sends "setRuleLogic" with Params under "params", carrying the rule set and its version ids.
 */
using Newtonsoft.Json;

using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetRuleLogic;

public class SetRuleLogicDto : BaseCommandDto
{
    public override string Method => "setRuleLogic";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
