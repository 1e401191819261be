/*
 * Writes a nullable device id string under "devid".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.RestartDevice;

internal sealed class Params
{
    [JsonProperty("devid")]
    public string? DeviceId { get; set; }
}
