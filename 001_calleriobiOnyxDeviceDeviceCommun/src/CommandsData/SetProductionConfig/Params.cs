/*
 * Writes the production config as an untyped JObject under "prodDevConf", so its inner keys are
 * not mapped to fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetProductionConfig;

internal sealed class Params
{
    [JsonProperty("prodDevConf")]
    public JObject? ProdDevConf { get; set; }
}
