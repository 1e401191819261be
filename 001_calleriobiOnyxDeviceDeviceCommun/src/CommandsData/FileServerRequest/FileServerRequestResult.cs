/*
 * Reply to fileServerRequest holding a status code and a body.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.FileServerRequest;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class FileServerRequestResult
{
    [JsonProperty("statusCode")]
    public int StatusCode { get; set; }

    /// <summary>
    /// Newtonsoft reads and writes byte arrays as Base64 strings.
    /// </summary>
    [JsonProperty("content")]
    public byte[] Content { get; set; }
}
