/*
 * Production identity inside the update metadata. It holds the same kinds of codes as
 * GetDeviceInfoResult, but under shorter keys such as line and type.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetFwUpdateMetadata;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class ProductionInfo
{
    [JsonProperty("line")]
    public int Line { get; set; }

    [JsonProperty("type")]
    public int Type { get; set; }

    [JsonProperty("subType")]
    public int SubType { get; set; }

    [JsonProperty("variant")]
    public int Variant { get; set; }

    [JsonProperty("subVariant")]
    public int SubVariant { get; set; }

    /// <summary>
    /// Features stays null if the key is absent.
    /// </summary>
    [JsonProperty("features")]
    public int[] Features { get; set; }
}
