/*
 * Reply read from the replaceList JSON object into a string-to-string dictionary; the dictionary
 * is null when the key is missing.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetMissingChunks;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetReplaceTokenListResult
{
    [JsonProperty("replaceList")]
    public Dictionary<string, string> ReplaceList { get; set; }
}
