/*
 * Holds a nullable JObject of production config, matching the field in Params.
 */
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetProductionConfig;

public class SetProductionConfigArgs
{
    public JObject? ProdDevConf { get; set; }
}
