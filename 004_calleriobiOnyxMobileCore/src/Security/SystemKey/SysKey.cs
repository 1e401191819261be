/*
 * Holds a list of key details, serialized under "keys" with Newtonsoft.Json, plus fixed length
 * settings of four and one that are never serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace callerio.biOnyx.Mobile.Core.Security.SystemKey;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class SysKey
{
    [JsonProperty("keys")]
    public List<SysKeyDetail> Keys { get; set; } = new();

    [JsonIgnore]
    public int DesiredLength { get; } = 4;

    [JsonIgnore]
    public int MinLength { get; } = 1;
}
