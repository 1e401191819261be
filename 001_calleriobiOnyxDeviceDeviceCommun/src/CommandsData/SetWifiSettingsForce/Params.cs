/*
 * Carries only "ssid" and "password", with no "encStandard" field.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettingsForce;

internal sealed class Params
{
    [JsonProperty("ssid")]
    public string? Ssid { get; set; }

    [JsonProperty("password")]
    public string? Password { get; set; }
}
