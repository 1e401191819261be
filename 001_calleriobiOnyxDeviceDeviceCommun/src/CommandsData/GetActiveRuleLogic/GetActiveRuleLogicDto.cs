using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetActiveRuleLogic;

/// <summary>
/// Sends "getActiveRuleLogic"; with includeRuleLogic set the reply carries the rule logic too.
/// </summary>
[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetActiveRuleLogicDto : BaseCommandDto
{
    public override string Method => "getActiveRuleLogic";

    /// <summary>
    /// Serialized under "params".
    /// </summary>
    [JsonProperty("params")]
    public Params Params { get; set; }
}
