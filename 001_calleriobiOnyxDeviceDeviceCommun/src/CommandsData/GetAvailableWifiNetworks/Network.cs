/*
 * One scanned network entry, read from the ssid, security and rssi keys.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class Network
{
    [JsonProperty("ssid")]
    public string Ssid { get; set; }

    [JsonProperty("security")]
    public string Security { get; set; }

    /// <summary>
    /// Rssi is text here but an int in WifiConnectionInfo, so comparing the two needs a conversion.
    /// </summary>
    [JsonProperty("rssi")]
    public string Rssi { get; set; }
}
