/*
 * Maps a reply with integer "prodState" and "prodSubState" plus an optional "message" string; the
 * integers stay 0 when their keys are absent.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProductionState;

public class GetProductionStateResult
{
    [JsonProperty("prodState")]
    public int ProdState { get; set; }

    [JsonProperty("prodSubState")]
    public int ProdSubState { get; set; }

    [JsonProperty("message")]
    public string? Message { get; set; }
}
