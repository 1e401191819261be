/*
 * Sends "setSystemKey" with Params under "params", carrying the "enckey" and "syskey" strings.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSystemKey;

internal sealed class SetSystemKeyCommandDto : BaseCommandDto
{
    public override string Method => "setSystemKey";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
