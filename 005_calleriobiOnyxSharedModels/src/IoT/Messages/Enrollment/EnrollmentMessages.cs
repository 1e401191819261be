using System;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment
{
    /// <summary>
    /// Step of a finger enrollment as the device reports it.
    /// </summary>
    public enum NotifyEnrollmentState
    {
        None = 0,
        WaitForFinger = 1,
        Acquire = 2,
        Extracting = 3,
        CalculateTemplate = 4,
        LiftFinger = 5,
        CheckLift = 6,
        Success = 7,
        Failure = 8,
        Done = 9,
    }

    /// <summary>
    /// Outcome of extracting features from one finger image.
    /// </summary>
    public enum ExtractionResult
    {
        None = 0,
        Success = 1,
        Detection = 2,
        Coverage = 3,
        FingerprintTooSmall = 4,
        Moisture = 5,
        TooWet = 6,
        TooCold = 7,
        FastShutter = 8,
    }

    /// <summary>
    /// Outcome of assessing a recorded image for the template.
    /// </summary>
    public enum AcceptanceResult
    {
        None = 0,
        Accepted = 1,
        Rejected = 2,
        Duplicate = 3,
    }

    /// <summary>
    /// Outcome of building the template for later identification.
    /// </summary>
    public enum ConstructionResult
    {
        None = 0,
        Success = 1,
        Failure = 2,
        NotEnoughData = 3,
    }

    /// <summary>
    /// A guiding command for the user: where to put the finger next.
    /// </summary>
    public enum EnrollVector
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 3,
        Right = 4,
        Center = 5,
    }

    /// <summary>
    /// Colour of one satellite of the enrollment progress picture.
    /// </summary>
    public enum SatelliteColor
    {
        Grey = 0,
        Yellow = 1,
        Green = 2,
    }

    /// <summary>
    /// The four satellites around the finger in the enrollment progress picture: grey for areas not
    /// recorded, yellow for areas partly recorded, green for areas done.
    /// </summary>
    public class SatellitePattern
    {
        [JsonProperty("top")]
        public SatelliteColor Top { get; set; }

        [JsonProperty("bottom")]
        public SatelliteColor Bottom { get; set; }

        [JsonProperty("left")]
        public SatelliteColor Left { get; set; }

        [JsonProperty("right")]
        public SatelliteColor Right { get; set; }
    }

    /// <summary>
    /// Parameters of the device's enrollment progress notification.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NotifyEnrollmentParams
    {
        [JsonProperty("apid")]
        public Guid AccessPropertyId { get; set; }

        [JsonProperty("enstat")]
        public NotifyEnrollmentState EnrollmentState { get; set; }

        [JsonProperty("entryc")]
        public int TryCount { get; set; }

        [JsonProperty("ennumtpl")]
        public int TemplateCount { get; set; }

        [JsonProperty("enextres")]
        public ExtractionResult ExtractionResult { get; set; }

        [JsonProperty("enaccres")]
        public AcceptanceResult AcceptanceResult { get; set; }

        [JsonProperty("enconres")]
        public ConstructionResult ConstructionResult { get; set; }

        [JsonProperty("enarea")]
        public int? Area { get; set; }

        [JsonProperty("pattern")]
        public SatellitePattern Pattern { get; set; }

        [JsonProperty("enrollVectors")]
        public EnrollVector[] Vectors { get; set; }

        [JsonProperty("sessid")]
        public int? SessionId { get; set; }
    }
}
