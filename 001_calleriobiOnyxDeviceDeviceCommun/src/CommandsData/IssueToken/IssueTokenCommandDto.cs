/*
 * Sends "issueToken" with Params written under "params", which holds the token type, optional
 * scopes and an optional access id.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;

public class IssueTokenCommandDto : BaseCommandDto
{
    public override string Method => "issueToken";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
