/*
 * Maps "wifistate" as an integer, and "ssid" and "rssi" as nullable strings, so rssi is never
 * parsed to a number here.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetWifiConnectionInfo;

public class GetWifiConnectionInfoResult
{
    [JsonProperty("wifistate")]
    public int Wifistate { get; set; }

    [JsonProperty("ssid")]
    public string? Ssid { get; set; }

    [JsonProperty("rssi")]
    public string? Rssi { get; set; }
}
