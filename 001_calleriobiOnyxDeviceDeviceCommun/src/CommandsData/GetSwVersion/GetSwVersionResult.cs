/*
 * Maps the JSON key "swVersion" onto a nullable string.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSwVersion;

public class GetSwVersionResult
{
    [JsonProperty("swVersion")]
    public string? SwVersion { get; set; }
}
