/*
 * One cloud connection entry in the connection info reply. GetConnectionInfoDTO holds these in an
 * array, so several can be reported at once.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class CloudInfo
{
    /// <summary>
    /// Connection State
    /// </summary>
    [JsonProperty("constate")]
    public ConnectionStateInfo ConnectionState { get; set; }

    /// <summary>
    /// Connection Reason
    /// </summary>
    [JsonProperty("conreas")]
    public CloudConnectionReas ConnectionReas { get; set; }

    /// <summary>
    /// Id is an opaque string, taken exactly as received.
    /// </summary>
    [JsonProperty("id")]
    public string Id { get; set; }
}
