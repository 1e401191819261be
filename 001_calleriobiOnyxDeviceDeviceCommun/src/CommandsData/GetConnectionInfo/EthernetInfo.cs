/*
 * Ethernet part of the connection info reply. It mirrors the wired fields of WifiConnectionInfo:
 * hostname, state, reason, MAC and the IP settings.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class EthernetInfo
{
    [JsonProperty("hostname")]
    public string Hostname { get; set; }

    [JsonProperty("constate")]
    public ConnectionStateInfo ConnectionState { get; set; }

    [JsonProperty("conreas")]
    public EthernetConnectionReas ConnectionReas { get; set; }

    [JsonProperty("mac")]
    public string Mac { get; set; }

    /// <summary>
    /// Address, gateway, netmask and DNS stay plain strings, and nothing here checks their format.
    /// </summary>
    [JsonProperty("ip")]
    public string Ip { get; set; }

    [JsonProperty("gw")]
    public string Gw { get; set; }

    [JsonProperty("netmask")]
    public string Netmask { get; set; }

    /// <summary>
    /// Dhpc maps the dhcp key; when the key is missing it reads as false.
    /// </summary>
    [JsonProperty("dhcp")]
    public bool Dhpc { get; set; }

    [JsonProperty("dns")]
    public string Dns { get; set; }
}
