/*
 * Bluetooth part of the connection info reply: connection state, reason and MAC address, using the
 * same constate and conreas keys as the other link types.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class BluetoothInfo
{
    [JsonProperty("constate")]
    public ConnectionStateInfo ConnectionState { get; set; }

    [JsonProperty("conreas")]
    public BluetoothConnectionReas ConnectionReas { get; set; }

    [JsonProperty("mac")]
    public string Mac { get; set; }
}
