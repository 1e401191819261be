/*
 * Carries a nullable serial number string "prodSn" and its integer type "prodSnTyp".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSerialNumber;

internal sealed class Params
{
    [JsonProperty("prodSn")]
    public string? ProdSn { get; set; }

    [JsonProperty("prodSnTyp")]
    public int ProdSnTyp { get; set; }
}
