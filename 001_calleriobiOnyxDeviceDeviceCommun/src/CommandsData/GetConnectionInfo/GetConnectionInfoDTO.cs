/*
 * Aggregated connection info reply: one object each for Wi-Fi, Ethernet, Bluetooth and internet,
 * plus arrays for cloud links and generic connections.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetConnectionInfoDTO
{
    [JsonProperty("wlan")]
    public WifiConnectionInfo Wlan { get; set; }

    [JsonProperty("eth")]
    public EthernetInfo Eth { get; set; }

    [JsonProperty("bt")]
    public BluetoothInfo Bt { get; set; }

    [JsonProperty("inet")]
    public InternetInfo inet { get; set; }

    /// <summary>
    /// An array field stays null, not empty, when its key is missing from the reply.
    /// </summary>
    [JsonProperty("cloud")]
    public CloudInfo[] Cloud { get; set; }

    [JsonProperty("connections")]
    public ConnectionInfo[] Connections { get; set; }
}
