/*
 * Keeps the "prodDevConf" JSON object as an untyped JObject, without mapping its inner keys to
 * fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProductionConfig;

public class GetProductionConfigResult
{
    [JsonProperty("prodDevConf")]
    public JObject? ProdDevConf { get; set; }
}
