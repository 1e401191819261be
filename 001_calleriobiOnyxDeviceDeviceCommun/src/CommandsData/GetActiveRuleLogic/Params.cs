/*
 * Single flag for getActiveRuleLogic; it is a non-nullable bool, so false is sent when it is
 * unset.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetActiveRuleLogic;

[JsonObject(MemberSerialization.OptIn)]
public class Params
{
    [JsonProperty("includeRuleLogic")]
    public bool IncludeRuleLogic { get; set; }
}
