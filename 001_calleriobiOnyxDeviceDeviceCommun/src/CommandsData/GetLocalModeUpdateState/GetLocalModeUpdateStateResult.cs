/*
 * Local update progress reply: chunk size, a range of file positions, the update state, the target
 * version and a signature string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetLocalModeUpdateStateResult
{
    /// <summary>
    /// Sizes and positions are ints, so their values are limited to about 2.1 billion, and missing
    /// keys read as 0.
    /// </summary>
    [JsonProperty("chunkSize")]
    public int ChunkSize { get; set; }

    [JsonProperty("fromFilePos")]
    public int FromFilePos { get; set; }

    [JsonProperty("toFilePos")]
    public int ToFilePos { get; set; }

    [JsonProperty("state")]
    public UpdateState State { get; set; }

    [JsonProperty("upvers")]
    public Version UpdateVersion { get; set; }
    
    [JsonProperty("signature")]
    public string Signature { get; set; }
}
