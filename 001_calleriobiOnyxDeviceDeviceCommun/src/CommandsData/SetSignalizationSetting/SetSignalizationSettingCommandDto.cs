/*
 * Sends "setSignalizationSetting" with Params under "params", carrying the "state" and "br"
 * values.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSignalizationSetting;

internal sealed class SetSignalizationSettingCommandDto : BaseCommandDto
{
    public override string Method => "setSignalizationSetting";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
