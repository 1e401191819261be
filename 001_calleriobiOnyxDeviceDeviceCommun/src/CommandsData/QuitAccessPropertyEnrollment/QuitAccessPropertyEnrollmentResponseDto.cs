/*
 * Maps a reply with the same two keys as the params: "apid" as a Guid and "sessid" as an integer.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.QuitAccessPropertyEnrollment;

public sealed class QuitAccessPropertyEnrollmentResponseDto
{
    [JsonProperty("apid")]
    public Guid AccessPropertyId { get; set; }

    [JsonProperty("sessid")]
    public int SessionId { get; set; }
}
