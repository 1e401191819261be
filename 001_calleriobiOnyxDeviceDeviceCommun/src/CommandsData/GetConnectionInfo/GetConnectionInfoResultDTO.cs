/*
 * Envelope for the connection info reply with id and result. It declares no error member, so an
 * error object in the reply is not read into this type.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetConnectionInfoResultDTO
{
    [JsonProperty("result")]
    public GetConnectionInfoDTO Result { get; set; }

    [JsonProperty("id")]
    public int Id { get; set; }
}
