/*
 * Maps the JSON key "prodSn" onto a nullable string.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSerialNumber;

public class GetSerialNumberResult
{
    [JsonProperty("prodSn")]
    public string? ProdSn { get; set; }
}
