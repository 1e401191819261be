/*
 * Maps an update reply: a nullable "version" string plus the integers "updateState" and
 * "updateSubState", which stay 0 when their keys are absent.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetUpdateState;

public class GetUpdateStateResult
{
    [JsonProperty("version")]
    public string? Version { get; set; }

    [JsonProperty("updateState")]
    public int UpdateState { get; set; }

    [JsonProperty("updateSubState")]
    public int UpdateSubState { get; set; }
}
