/*
 * Error part of a device reply, pairing a code with its message under the code and message keys.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.BaseCommandData;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class ErrorResult
{
    [JsonProperty("code")]
    public ErrorCode ErrorCode { get; set; }

    [JsonProperty("message")]
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Example: code Ok with message "x" gives {ErrorCode=Ok, ErrorMessage=x}; the doubled braces
    /// emit literal braces.
    /// </summary>
    public override string ToString()
    {
        return $"{{{nameof(ErrorCode)}={ErrorCode}, {nameof(ErrorMessage)}={ErrorMessage}}}";
    }
}
