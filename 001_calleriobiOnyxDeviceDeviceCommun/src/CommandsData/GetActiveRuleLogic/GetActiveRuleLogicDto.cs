using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetActiveRuleLogic;

/// <summary>
/// Its method is "setRuleLogic", although the class name says get.
/// </summary>
[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetActiveRuleLogicDto : BaseCommandDto
{
    public override string Method => "setRuleLogic";

    /// <summary>
    /// Serialized under "params".
    /// </summary>
    [JsonProperty("params")]
    public Params Params { get; set; }
}
