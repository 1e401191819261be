/*
 * Carries the access property id "apid" as a non-nullable Guid and the integer session id
 * "sessid".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.QuitAccessPropertyEnrollment;

public sealed class QuitAccessPropertyEnrollmentParamsDto
{
    [JsonProperty("apid")]
    public Guid AccessPropertyId { get; set; }

    [JsonProperty("sessid")]
    public int SessionId { get; set; }
}
