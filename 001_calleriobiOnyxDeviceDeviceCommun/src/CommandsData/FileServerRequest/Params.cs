/*
 * Request parameters for fileServerRequest.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.FileServerRequest;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class Params
{
    /// <summary>
    /// This Method is a JSON field of the request, unrelated to the command's own Method override.
    /// </summary>
    [JsonProperty("method")]
    public string Method { get; set; }

    [JsonProperty("uri")]
    public string Uri { get; set; }

    /// <summary>
    /// Content travels as a Base64 string.
    /// </summary>
    [JsonProperty("content")]
    public byte[] Content { get; set; }
}
