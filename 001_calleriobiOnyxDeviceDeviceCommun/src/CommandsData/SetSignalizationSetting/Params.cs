/*
 * Writes a SignalingState under "state" and an unsigned brightness under "br".
 */
using callerio.biOnyx.Shared.Models.Device;

using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSignalizationSetting;

internal sealed class Params
{
    [JsonProperty("state")]
    public SignalingState State { get; set; }

    [JsonProperty("br")]
    public uint Brightness { get; set; }
}
