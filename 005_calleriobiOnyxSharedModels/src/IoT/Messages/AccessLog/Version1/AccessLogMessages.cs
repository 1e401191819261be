using System;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1.Filter;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using JsonSubTypes;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1
{
    /// <summary>
    /// Kind of output an access log entry reports.
    /// </summary>
    public enum OutputType
    {
        None = 0,
        Relay = 1,
        ApiCall = 2,
        SmartHomeConnection = ApiCall,
        NotificationApiCall = 3,
        AlexaRoutineNotification = 4,
        AlexaSpeak = 5,
    }

    /// <summary>
    /// An access log entry (version 1) as a device or the app writes it. Entries are either positive
    /// (an output ran) or negative (the access was rejected).
    /// </summary>
    [JsonConverter(typeof(JsonSubtypes), "result")]
    [JsonSubtypes.KnownSubType(typeof(AccessLogMessageDTOPositive), "positive")]
    [JsonSubtypes.KnownSubType(typeof(AccessLogMessageDTONegative), "negative")]
    public abstract class AccessLogMessageDTOBase
    {
        [JsonProperty("ver")]
        public int Version { get; set; } = 1;

        [JsonProperty("result")]
        public abstract string Result { get; }

        /// <summary>
        /// When the access happened (UTC).
        /// </summary>
        [JsonProperty("ts")]
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// An access that ran an output.
    /// </summary>
    public class AccessLogMessageDTOPositive : AccessLogMessageDTOBase
    {
        public override string Result => "positive";

        [JsonProperty("params")]
        public AccessLogParamsPositive Params { get; set; }
    }

    /// <summary>
    /// An access that was rejected (unknown finger, outside the time window...).
    /// </summary>
    public class AccessLogMessageDTONegative : AccessLogMessageDTOBase
    {
        public override string Result => "negative";

        [JsonProperty("params")]
        public AccessLogParamsNegative Params { get; set; }
    }

    public class AccessLogParamsPositive
    {
        [JsonProperty("input")]
        public AccessLogInputData Input { get; set; }

        [JsonProperty("output")]
        public AccessLogOutputData Output { get; set; }

        [JsonProperty("filter", NullValueHandling = NullValueHandling.Ignore)]
        public AccessLogFilterData Filter { get; set; }
    }

    public class AccessLogParamsNegative
    {
        [JsonProperty("input")]
        public AccessLogInputData Input { get; set; }

        [JsonProperty("extractionResult")]
        public ExtractionResult ExtractionResult { get; set; }

        [JsonProperty("filter", NullValueHandling = NullValueHandling.Ignore)]
        public AccessLogFilterData Filter { get; set; }
    }

    /// <summary>
    /// What triggered the access: an access property (of a person) or a digital input, on which device.
    /// </summary>
    public class AccessLogInputData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public AccessPropertyTypeEnum Type { get; set; }

        [JsonProperty("apid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? AccessPropertyId { get; set; }

        [JsonProperty("finger", NullValueHandling = NullValueHandling.Ignore)]
        public FingerIdentifier? FingerIdentifier { get; set; }

        /// <summary>
        /// The user id, or its hash in entries a device wrote.
        /// </summary>
        [JsonProperty("userId", NullValueHandling = NullValueHandling.Ignore)]
        public string UserId { get; set; }

        [JsonProperty("digitalInput", NullValueHandling = NullValueHandling.Ignore)]
        public int? DigitalInput { get; set; }

        [JsonProperty("acquireDeviceId", NullValueHandling = NullValueHandling.Ignore)]
        public string AcquireDeviceId { get; set; }
    }

    /// <summary>
    /// The output that ran.
    /// </summary>
    [JsonConverter(typeof(JsonSubtypes), "type")]
    [JsonSubtypes.KnownSubType(typeof(AccessLogOutputDataRelay), OutputType.Relay)]
    [JsonSubtypes.KnownSubType(typeof(AccessLogOutputDataApiCall), OutputType.ApiCall)]
    [JsonSubtypes.KnownSubType(typeof(AccessLogOutputDataApiCall), OutputType.NotificationApiCall)]
    [JsonSubtypes.KnownSubType(typeof(AccessLogOutputDataAlexa), OutputType.AlexaRoutineNotification)]
    [JsonSubtypes.KnownSubType(typeof(AccessLogOutputDataAlexa), OutputType.AlexaSpeak)]
    public class AccessLogOutputData
    {
        [JsonProperty("type")]
        public OutputType Type { get; set; }

        /// <summary>
        /// Name of the function (and its operation, after "&lt;op&gt;").
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("actionDeviceId", NullValueHandling = NullValueHandling.Ignore)]
        public string ActionDeviceId { get; set; }
    }

    public class AccessLogOutputDataRelay : AccessLogOutputData
    {
        [JsonProperty("action")]
        public int ActionId { get; set; }
    }

    public class AccessLogOutputDataApiCall : AccessLogOutputData
    {
        [JsonProperty("host")]
        public string HostName { get; set; }

        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public int? ResponseStatus { get; set; }
    }

    public class AccessLogOutputDataAlexa : AccessLogOutputData
    {
        [JsonProperty("endpointId")]
        public string EndpointId { get; set; }

        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public int? ResponseStatus { get; set; }
    }
}
