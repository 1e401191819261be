using System;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment.Responses
{
    /// <summary>
    /// The device's answer to the start of an enrollment.
    /// </summary>
    public class EnrollmentResponse : BaseDmiCallResponse<EnrollmentResult>
    {
    }

    /// <summary>
    /// The enrollment that was started: its access property and the session to follow it with.
    /// </summary>
    public class EnrollmentResult
    {
        [JsonProperty("apid")]
        public Guid AccessPropertyId { get; set; }

        [JsonProperty("sessid")]
        public int? SessionId { get; set; }
    }
}
