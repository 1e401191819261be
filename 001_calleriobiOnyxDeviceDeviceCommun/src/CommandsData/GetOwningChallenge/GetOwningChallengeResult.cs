/*
 * Maps the JSON key "challenge" onto a nullable string when a reply is deserialized.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetOwningChallenge;

public class GetOwningChallengeResult
{
    [JsonProperty("challenge")]
    public string? Challenge { get; set; }
}
