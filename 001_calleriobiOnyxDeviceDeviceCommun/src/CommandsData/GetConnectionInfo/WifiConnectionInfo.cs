/*
 * Wi-Fi part of the connection info reply: network identity, security, hostname, state and reason,
 * MAC, IP settings and signal readings.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class WifiConnectionInfo
{
    /// <summary>
    /// Strings are taken as received; an absent key leaves null.
    /// </summary>
    [JsonProperty("ssid")]
    public string Ssid { get; set; }

    [JsonProperty("bssid")]
    public string Bssid { get; set; }

    [JsonProperty("security")]
    public string Security { get; set; }

    [JsonProperty("hostname")]
    public string Hostname { get; set; }

    [JsonProperty("constate")]
    public ConnectionStateInfo ConnectionState { get; set; }

    [JsonProperty("conreas")]
    public WifiConnectionReas ConnectionReas { get; set; }

    [JsonProperty("mac")]
    public string Mac { get; set; }

    [JsonProperty("ip")]
    public string Ip { get; set; }

    [JsonProperty("gw")]
    public string Gw { get; set; }

    [JsonProperty("netmask")]
    public string Netmask { get; set; }

    /// <summary>
    /// Dhpc maps the dhcp key; when the key is absent it stays false.
    /// </summary>
    [JsonProperty("dhcp")]
    public bool Dhpc { get; set; }

    [JsonProperty("dns")]
    public string Dns { get; set; }

    /// <summary>
    /// Rssi and sgnl are ints, so a missing key leaves 0, which cannot be told apart from a
    /// reported 0.
    /// </summary>
    [JsonProperty("rssi")]
    public int Rssi { get; set; }

    [JsonProperty("sgnl")]
    public int sgnl { get; set; }
}
