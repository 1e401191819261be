/*
 * Reply carrying the missing chunks as one string; any list inside that string is not parsed here.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetMissingChunks;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetMissingChunksResult
{
    [JsonProperty("missingChunks")]
    public string MissingChunks { get; set; }
}
