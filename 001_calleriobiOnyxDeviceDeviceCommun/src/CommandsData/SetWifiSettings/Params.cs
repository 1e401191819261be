/*
 * Carries the "ssid" and "password" strings plus an integer "encStandard".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettings;

internal sealed class Params
{
    [JsonProperty("ssid")]
    public string? Ssid { get; set; }
    [JsonProperty("password")]
    public string? Password { get; set; }
    [JsonProperty("encStandard")]
    public int EncStandard { get; set; }
}
