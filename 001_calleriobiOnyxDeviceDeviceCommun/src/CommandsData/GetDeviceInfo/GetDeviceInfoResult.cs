/*
 * Device identity reply made of numeric product type, subtype, line, variant and subvariant codes,
 * plus a feature list.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetDeviceInfo;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetDeviceInfoResult
{
    [JsonProperty("prodDevTyp")]
    public int ProdDevTyp { get; set; }

    [JsonProperty("prodDevSubTyp")]
    public int ProdDevSubTyp { get; set; }

    [JsonProperty("prodDevLine")]
    public int ProdDevLine { get; set; }

    [JsonProperty("prodDevVar")]
    public int ProdDevVar { get; set; }

    [JsonProperty("prodDevSubVar")]
    public int ProdDevSubVar { get; set; }

    /// <summary>
    /// ProdDevFeats is null when the key is missing, and empty when the device sends an empty
    /// array.
    /// </summary>
    [JsonProperty("prodDevFeats")]
    public int[] ProdDevFeats { get; set; }
}
