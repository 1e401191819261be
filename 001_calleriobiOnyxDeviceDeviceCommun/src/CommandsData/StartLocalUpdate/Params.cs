/*
 * Carries the "header" and "upvers" strings and an integer "maxChunkSize".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartLocalUpdate;

internal sealed class Params
{
    [JsonProperty("header")]
    public string? Header { get; set; }

    [JsonProperty("upvers")]
    public string? Upvers { get; set; }

    [JsonProperty("maxChunkSize")]
    public int MaxChunkSize { get; set; }
}
