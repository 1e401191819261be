/*
 * Writes the ProdSnTyp integer under the JSON key "prodSnTyp".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSerialNumber;

internal sealed class Params
{
    [JsonProperty("prodSnTyp")]
    public int ProdSnTyp { get; set; }
}
