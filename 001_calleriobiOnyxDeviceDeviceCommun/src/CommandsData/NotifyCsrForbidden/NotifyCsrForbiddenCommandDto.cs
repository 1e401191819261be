/*
 * Sends "notifyCsrForbidden" with Params under "params", carrying an optional session id, an error
 * code and an error reason.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.NotifyCsrForbidden;

internal sealed class NotifyCsrForbiddenCommandDto : BaseCommandDto
{
    public override string Method => "notifyCsrForbidden";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
