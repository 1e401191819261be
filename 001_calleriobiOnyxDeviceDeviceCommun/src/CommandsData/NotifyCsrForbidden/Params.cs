/*
 * Carries a nullable "sessid", an "error" value typed as JsonRpcErrorCode, and a nullable
 * "errorReason" string for the notifyCsrForbidden request.
 */
using callerio.biOnyx.Shared.JsonRpc;

using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.NotifyCsrForbidden;

internal sealed class Params
{
    [JsonProperty("sessid")]
    public int? SessionId { get; set; }

    /// <summary>
    /// Der Fehlercode.
    /// </summary>
    [JsonProperty("error")]
    public JsonRpcErrorCode ErrorCode { get; set; }

    /// <summary>
    /// Der Fehlergrund.
    /// </summary>
    [JsonProperty("errorReason")]
    public string? ErrorReason { get; set; }
}
