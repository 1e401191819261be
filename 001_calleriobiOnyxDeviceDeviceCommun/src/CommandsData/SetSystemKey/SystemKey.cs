/*
 * Maps a key record: "key", "expDate" and "invDate" stay plain strings, so dates are not parsed
 * here, and "keyType" is an integer.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSystemKey;

public class SystemKey
{
    [JsonProperty("key")]
    public string? Key { get; set; }

    [JsonProperty("expDate")]
    public string? ExpDate { get; set; }
    [JsonProperty("invDate")]
    public string? InvDate { get; set; }
    [JsonProperty("keyType")]
    public int KeyType { get; set; }
}
