/*
 * Turns version 1 access log entries into one read-only view model for display.
 * AccessLogMessageParser maps a positive or negative entry onto AccessLogMessage, using the
 * reporting device's id when the entry names none. AccessLogBuilder creates positive entries of
 * the same version 1 shape for actions started in the app. The constructor sets the fixed fields,
 * then the parser sets the settable ones, so the input type from Fill replaces the constructor's
 * guess.
 */
using System;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1.Filter;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog
{
    /// <summary>
    /// An access log entry in the form the app shows it, whatever format it was written in.
    /// </summary>
    public class AccessLogMessage
    {
        public AccessLogMessage(DateTime timestamp, int? action, string actionDeviceId, string acquireDeviceId, Guid? accessPropertyId, DigitalInputDTO digitalInput, AccessLogResultTypeEnum accessLogResult, ExtractionResult extractionResult, AccessLogFilterDataTimeWindowResult filterDataTimeWindowResult)
        {
            Timestamp = timestamp;
            Action = action;
            ActionDeviceId = actionDeviceId;
            AcquireDeviceId = acquireDeviceId;
            AccessPropertyId = accessPropertyId;
            DigitalInput = digitalInput;
            AccessLogResult = accessLogResult;
            ExtractionResult = extractionResult;
            FilterDataTimeWindowResult = filterDataTimeWindowResult;
            // This is only a first guess; Fill overwrites it with the input's own type whenever
            // the entry has input data.
            AccessPropertyType = digitalInput != null ? AccessPropertyTypeEnum.DigitalInput : AccessPropertyTypeEnum.Unknown;
        }

        public DateTime Timestamp { get; }
        public int? Action { get; }
        public string ActionDeviceId { get; }
        public string AcquireDeviceId { get; }
        public Guid? AccessPropertyId { get; }
        public DigitalInputDTO DigitalInput { get; }
        public AccessLogResultTypeEnum AccessLogResult { get; }
        public ExtractionResult ExtractionResult { get; }
        public AccessLogFilterDataTimeWindowResult FilterDataTimeWindowResult { get; }
        /// <summary>
        /// The settable properties below keep their defaults unless the parser sets them, so
        /// negative entries always show OutputType.None and have no function, host or status.
        /// </summary>
        public AccessPropertyTypeEnum AccessPropertyType { get; set; }
        public FingerIdentifier? FingerIdentifier { get; set; }
        public OutputType AccessLogOutputType { get; set; }
        public string FunctionName { get; set; }
        public string HostName { get; set; }
        public int? ResponseStatus { get; set; }
        public Guid? UserId { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// An access log entry in the format before version 1.
    /// </summary>
    public class AccessLogMessageDTO_0
    {
        /// <summary>
        /// The older format uses these short JSON keys; "apResult" below lands in
        /// AccessPropertyResult.
        /// </summary>
        [JsonProperty("ts")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("action")]
        public int? Action { get; set; }

        [JsonProperty("actionDeviceId")]
        public string ActionDeviceId { get; set; }

        [JsonProperty("acquireDeviceId")]
        public string AcquireDeviceId { get; set; }

        /// <summary>
        /// A guid, or a digital input as "Type_Number".
        /// </summary>
        [JsonProperty("apid")]
        public string AccessPropertyId { get; set; }

        [JsonProperty("apResult")]
        public AccessLogResultTypeEnum AccessPropertyResult { get; set; }

        [JsonProperty("extractionResult")]
        public ExtractionResult ExtractionResult { get; set; }
    }

    /// <summary>
    /// Turns a version 1 entry into an <see cref="AccessLogMessage"/>.
    /// </summary>
    public static class AccessLogMessageParser
    {
        public static AccessLogMessage BuildAccessLogMessage(AccessLogMessageDTOBase message, string deviceId)
        {
            // Matching is on the runtime type, so a null message or any other subclass falls to
            // default and yields null, which callers must handle.
            switch (message)
            {
                case AccessLogMessageDTOPositive positive:
                {
                    var input = positive.Params?.Input;
                    var output = positive.Params?.Output;
                    // Only relay outputs carry an action id. For example, relay ActionId 3 gives
                    // Action 3, while an API call or Alexa output gives null.
                    int? action = output is AccessLogOutputDataRelay relay ? relay.ActionId : null;
                    // A positive entry has no extraction result of its own, so it is always
                    // Allowed with Success. Missing device ids fall back to the device that
                    // delivered the log.
                    var result = new AccessLogMessage(
                        positive.Timestamp,
                        action,
                        output?.ActionDeviceId ?? deviceId,
                        input?.AcquireDeviceId ?? deviceId,
                        input?.AccessPropertyId,
                        ToDigitalInput(input),
                        AccessLogResultTypeEnum.Allowed,
                        ExtractionResult.Success,
                        positive.Params?.Filter?.TimeWindowResult ?? AccessLogFilterDataTimeWindowResult.Unknown);
                    // Fill must come after construction because it replaces AccessPropertyType.
                    Fill(result, input);
                    result.AccessLogOutputType = output?.Type ?? OutputType.None;
                    result.FunctionName = output?.Name;
                    // The API call subtype covers both ApiCall and NotificationApiCall types, and
                    // only it carries a host name.
                    if (output is AccessLogOutputDataApiCall apiCall)
                    {
                        result.HostName = apiCall.HostName;
                        result.ResponseStatus = apiCall.ResponseStatus;
                    }
                    else if (output is AccessLogOutputDataAlexa alexa)
                    {
                        result.ResponseStatus = alexa.ResponseStatus;
                    }

                    return result;
                }

                case AccessLogMessageDTONegative negative:
                {
                    var input = negative.Params?.Input;
                    // A rejected entry never runs an output, so the action is null and the action
                    // device is always the reporting device. ExtractionResult becomes None when
                    // params are missing.
                    var result = new AccessLogMessage(
                        negative.Timestamp,
                        null,
                        deviceId,
                        input?.AcquireDeviceId ?? deviceId,
                        input?.AccessPropertyId,
                        ToDigitalInput(input),
                        AccessLogResultTypeEnum.Rejected,
                        negative.Params?.ExtractionResult ?? ExtractionResult.None,
                        negative.Params?.Filter?.TimeWindowResult ?? AccessLogFilterDataTimeWindowResult.Unknown);
                    Fill(result, input);
                    return result;
                }

                default:
                    return null;
            }
        }

        private static DigitalInputDTO ToDigitalInput(AccessLogInputData input)
        {
            // The value must fit a byte (0 to 255). For example, 3 gives input number 3, while -1
            // or 300 gives null and no digital input is shown.
            if (input?.DigitalInput == null || input.DigitalInput < 0 || input.DigitalInput > byte.MaxValue)
            {
                return null;
            }

            return new DigitalInputDTO(default, (byte)input.DigitalInput.Value);
        }

        /// <summary>
        /// Without input data the message keeps the constructor's values and null user fields.
        /// </summary>
        private static void Fill(AccessLogMessage message, AccessLogInputData input)
        {
            if (input == null)
            {
                return;
            }

            message.AccessPropertyType = input.Type;
            message.FingerIdentifier = input.FingerIdentifier;
            message.UserName = input.Name;
            // Any user id text that does not parse as a GUID leaves UserId null, while UserName is
            // still copied.
            message.UserId = Guid.TryParse(input.UserId, out var userId) ? userId : null;
        }
    }

    /// <summary>
    /// Access log entries the app writes itself, for actions started in the app.
    /// </summary>
    public static class AccessLogBuilder
    {
        /// <summary>
        /// The ushort action id widens to int without loss.
        /// </summary>
        public static AccessLogMessageDTOPositive BuildRelayAccessLog(ushort actionId, string functionName, Guid userId, string userName)
        {
            return Build(userId, userName, new AccessLogOutputDataRelay { Type = OutputType.Relay, ActionId = actionId, Name = functionName });
        }

        public static AccessLogMessageDTOPositive BuildWebHookCallAccessLog(string functionName, string hostName, int? responseStatus, Guid userId, string userName)
        {
            return Build(userId, userName, new AccessLogOutputDataApiCall { Type = OutputType.ApiCall, Name = functionName, HostName = hostName, ResponseStatus = responseStatus });
        }

        public static AccessLogMessageDTOPositive BuildAlexaAccessLog(string functionName, Guid userId, string userName, string alexaSmartLockId, int? responseStatus)
        {
            return Build(userId, userName, new AccessLogOutputDataAlexa { Type = OutputType.AlexaRoutineNotification, Name = functionName, EndpointId = alexaSmartLockId, ResponseStatus = responseStatus });
        }

        /// <summary>
        /// The timestamp is the UTC time of this call. Guid.ToString() writes the hyphenated form,
        /// which the parser's Guid.TryParse reads back. No device ids or filter are set, so parsing
        /// falls back to the device id and gives TimeWindowResult Unknown.
        /// </summary>
        private static AccessLogMessageDTOPositive Build(Guid userId, string userName, AccessLogOutputData output)
        {
            return new AccessLogMessageDTOPositive
            {
                Timestamp = DateTime.UtcNow,
                Params = new AccessLogParamsPositive
                {
                    Input = new AccessLogInputData
                    {
                        Name = userName,
                        Type = AccessPropertyTypeEnum.MobileAccessApp,
                        UserId = userId.ToString(),
                    },
                    Output = output,
                },
            };
        }
    }
}
