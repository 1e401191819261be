/*
 * Maps the JSON key "key" onto a nullable string.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetPublicKey;

public class GetPublicKeyResult
{
    [JsonProperty("key")]
    public string? Key { get; set; }
}
