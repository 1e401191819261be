/*
 * Carries two nullable strings written under the JSON keys "enckey" and "syskey".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSystemKey;

internal sealed class Params
{
    [JsonProperty("enckey")]
    public string? EncKey { get; set; }

    [JsonProperty("syskey")]
    public string? SysKey { get; set; }
}
