using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAccessPropertyEnrollmentState
{
    /// <summary>
    /// Query arguments. Both keys are always written because value types cannot be null.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class GetAccessPropertyEnrollmentStateParamsDto
    {
        /// <summary>
        /// Access property identifier.
        /// </summary>
        [JsonProperty("apid")]
        public System.Guid AccessPropertyId { get; set; }
        /// <summary>
        /// Session id being queried.
        /// </summary>
        [JsonProperty("sessid")]
        public int SessionId { get; set; }
    }

    /// <summary>
    /// Enrollment status reply. Area and SessionId are nullable and stay null when the device omits
    /// them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class GetAccessPropertyEnrollmentStateResponseDto
    {
        /// <summary>
        /// Access property identifier
        /// </summary>
        [JsonProperty("apid")]
        public System.Guid AccessPropertyId { get; set; }
        /// <summary>
        /// Enrollment state. Indicates the start, success or failure of enrollment.
        /// </summary>
        [JsonProperty("enstat")]
        public NotifyEnrollmentState EnrollmentState { get; set; }
        /// <summary>
        /// Attempt number. 0 is the first attempt.
        /// </summary>
        [JsonProperty("entryc")]
        public int TryCount { get; set; }
        /// <summary>
        /// Number of templates that have already been recorded successfully.
        /// </summary>
        [JsonProperty("ennumtpl")]
        public int TemplateCount { get; set; }
        /// <summary>
        /// Result of the recording.
        /// </summary>
        [JsonProperty("enextres")]
        public ExtractionResult ExtractionResult { get; set; }
        /// <summary>
        /// Result of the recording's assessment
        /// </summary>
        [JsonProperty("enaccres")]
        public AcceptanceResult AcceptanceResult { get; set; }
        /// <summary>
        /// Result of creating a standard for future identification
        /// </summary>
        [JsonProperty("enconres")]
        public ConstructionResult ConstructionResult { get; set; }
        /// <summary>
        /// Area of image quality.
        /// </summary>
        [JsonProperty("enarea")]
        public int? Area { get; set; }
        /// <summary>
        /// Vector of commands used to guide the user step by step.
        /// </summary>
        [JsonProperty("enrollVectors")]
        public EnrollVector[] Vectors { get; set; }
        /// <summary>
        /// Session identifier for using this API to return state updates for a session.
        /// </summary>
        [JsonProperty("sessid")]
        public int? SessionId { get; set; }
    }
}
