/*
 * Generic reply envelope that pairs the reply id with a typed result and an optional error.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.BaseCommandData;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class ResultDto<TResult>
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("result")]
    public TResult Result { get; set; }
    [JsonProperty("error")]
    public ErrorResult Error { get; set; }

    /// <summary>
    /// Result is not checked: a null error or code Ok both count as success, even when no result
    /// came back.
    /// </summary>
    public bool IsSuccess => Error == null || Error.ErrorCode == ErrorCode.Ok;
}
