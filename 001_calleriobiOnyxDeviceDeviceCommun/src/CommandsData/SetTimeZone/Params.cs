/*
 * Writes a nullable string under the JSON key "tz".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetTimeZone;

internal sealed class Params
{
    [JsonProperty("tz")]
    public string? Tz { get; set; }
}
