/*
 * Writes an OnboardingMode value under the JSON key "onmode".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;

internal sealed class Params
{
    [JsonProperty("onmode")]
    public OnboardingMode OnMode { get; set; }
}
