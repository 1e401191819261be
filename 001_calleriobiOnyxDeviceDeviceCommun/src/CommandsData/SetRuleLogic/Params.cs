/*
 * Carries a RuleSetDto under "ruleLogic" with its "ruleVersionId"; "lastRuleVersionId" is left out
 * of the JSON when null, since null is a string's default value.
 */
using callerio.biOnyx.Shared.Models.RuleSets.Serialization;

using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetRuleLogic;

public class Params
{
    [JsonProperty("ruleLogic")]
    public RuleSetDto? RuleLogic { get; set; }

    [JsonProperty("ruleVersionId")]
    public string? RuleVersionId { get; set; }

    [JsonProperty("lastRuleVersionId", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? LastRuleVersionId { get; set; }
}
