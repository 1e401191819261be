/*
 * The "tokenType" key is always written; "issueScope" and "tokenAccessId" are left out when null,
 * so a request that sets only TokenType sends one key.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;

public class Params
{
    [JsonProperty("issueScope", NullValueHandling = NullValueHandling.Ignore)]
    public IssueScope[]? IssueScope { get; set; }

    [JsonProperty("tokenAccessId", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? TokenAccessId { get; set; }

    [JsonProperty("tokenType")]
    public TokenType TokenType { get; set; }
}
