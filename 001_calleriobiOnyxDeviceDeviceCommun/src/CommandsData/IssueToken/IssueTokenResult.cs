/*
 * Maps the keys "token" and "jti"; the "jti" value lands in TokenId.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;

public class IssueTokenResult
{
    [JsonProperty("token")]
    public string? Token { get; set; }

    [JsonProperty("jti")]
    public string? TokenId { get; set; }
}
