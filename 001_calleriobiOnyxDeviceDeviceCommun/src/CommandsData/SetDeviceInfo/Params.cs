/*
 * Carries five production device integers, "prodDevTyp", "prodDevSubTyp", "prodDevLine",
 * "prodDevVar" and "prodDevSubVar", matching SetDeviceInfoArgs field for field.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetDeviceInfo;

internal sealed class Params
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
}
