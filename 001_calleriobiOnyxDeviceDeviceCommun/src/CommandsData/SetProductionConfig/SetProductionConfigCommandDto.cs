/*
 * Sends "setProductionConfig" with Params under "params", carrying the "prodDevConf" JSON object.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetProductionConfig;

internal sealed class SetProductionConfigCommandDto : BaseCommandDto
{
    public override string Method => "setProductionConfig";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
