/*
 * Reply to getActiveRuleLogic carrying the active rule version id and, optionally, the rule set.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetActiveRuleLogic;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetActiveRuleLogicResult
{
    [JsonProperty("ruleVersionId")]
    public string RuleVersionId { get; set; }

    /// <summary>
    /// Required.Default lets the key be absent or null without an error, which leaves RuleLogic
    /// null.
    /// </summary>
    [JsonProperty("ruleLogic", Required = Required.Default)]
    public callerio.biOnyx.Shared.Models.RuleSets.Serialization.RuleSetDto RuleLogic { get; set; }
}
