/*
 * Generic connection entry listed under connections, with state, reason, id and a numeric
 * connection type.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

/// <summary>
/// Without an opt-in JsonObject attribute, every public property is serialized, so an added
/// property without JsonProperty would appear under its C# name.
/// </summary>
public class ConnectionInfo
{
    /// <summary>
    /// Connection State
    /// </summary>
    [JsonProperty("constate")]
    public ConnectionStateInfo Constate { get; set; }

    /// <summary>
    /// Connection Reason
    /// </summary>
    [JsonProperty("conreas")]
    public ConnectionConnectionReas ConnectionReas { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("contype")]
    public int Contype { get; set; }
}
