/*
 * Turns one access-log record into the texts and the icon for a single row of a log list. The
 * constructor does all the work once: it converts the event time to local time, then derives the
 * day, event text, user text, identifier text and image from the record's flags, action and access
 * property type. Order matters because the event text reads FunctionName before the last step
 * overwrites it for notification API entries. The derived properties are not recomputed if
 * LogEntry changes afterwards.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Shared.Http;
using callerio.biOnyx.Shared.Models;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog;

namespace callerio.biOnyx.Mobile.Views.Logs
{
    public class LogsOverviewViewModel
    {
        /// <summary>
        /// Holds the caller's own DTO instance, not a copy, so the time conversion and the
        /// FunctionName rewrite in the constructor also change the object the caller passed in.
        /// </summary>
        public LogOverviewDTO LogEntry { get; set; }

        public string EventDay { get; }

        public string EventText { get; set; }

        public string UserText { get; set; }

        public string IdentifierText { get; set; }

        public ImageSource AccessTypeImage { get; set; }

        public LogsOverviewViewModel(LogOverviewDTO logOverViewDto)
        {
            LogEntry = logOverViewDto ?? throw new ArgumentNullException(nameof(logOverViewDto));
            // Converts before EventDay is taken, so the day shown is the local date. For example,
            // 23:30 UTC becomes 00:30 the next day in a UTC+1 zone.
            LogEntry.EventTime = logOverViewDto.EventTime.ToLocalTime();
            EventDay = LogEntry.EventTime.ToShortDateString();
            EventText = GetEventText();
            UserText = GetUserText();
            IdentifierText = GetIdentifierText();
            AccessTypeImage = GetImageFromAccessPropertyType(logOverViewDto.AccessPropertyType);
            // Must stay last: CreateEventTextForAction, CreateEventTextForSmartHomeConnection and
            // the Alexa text read FunctionName. Overwriting it earlier would put the result word
            // into those messages.
            LogEntry.FunctionName = GetFunctionText();
        }

        private ImageSource GetImageFromAccessPropertyType(AccessPropertyTypeEnum accessPropertyType)
        {
            // An entry with no relay action that is none of the three special call kinds gets the
            // warning icon. This includes time-schedule rejections, which have no icon of their
            // own.
            if (LogEntry.Action == null && !LogEntry.IsSmartHomeConnectionCall && !LogEntry.IsAlexaRoutineNotification && !LogEntry.IsNotificationApiCall) { return ImageSource.FromFile("ic_warning_red"); }
            // A non-success HTTP status shows the warning icon for smart home and Alexa entries.
            // It is checked before the Alexa logo, so a failed Alexa routine never shows that
            // logo.
            if (LogEntry.IsSmartHomeConnectionCall || LogEntry.IsAlexaRoutineNotification) { if(HttpHelper.IsSuccessStatusCode(LogEntry.ResponseStatus) == false) { return ImageSource.FromFile("ic_warning_red"); } }
            if (LogEntry.IsAlexaRoutineNotification) { return ImageSource.FromFile("alexa_logo"); }
            if (LogEntry.IsNotificationApiCall) { return ImageSource.FromFile("ic_notificationApi"); }

            // Reached only by entries that carry an action or are successful smart home calls. The
            // icon then depends on how access was made.
            switch (accessPropertyType)
            {
                case AccessPropertyTypeEnum.Unknown:
                    return ImageSource.FromFile("ic_warning_red");
                case AccessPropertyTypeEnum.Fingerprint:
                    return ImageSource.FromFile("fingerprint");
                case AccessPropertyTypeEnum.MobileId:
                    return ImageSource.FromFile("smartphone");
                case AccessPropertyTypeEnum.KeyFob:
                    return ImageSource.FromFile("blefob");
                case AccessPropertyTypeEnum.RfidCard:
                    return ImageSource.FromFile("rfidCard");
                case AccessPropertyTypeEnum.DigitalInput:
                    return ImageSource.FromFile("relais");
            }

            // Any enum value not listed above also falls back to the warning icon.
            return ImageSource.FromFile("ic_warning_red");
        }

        /// <summary>
        /// Get the correct message for the access event type based on the access log result.
        /// </summary>
        /// <returns>success, fail or in range of action.</returns>
        private string GetFunctionText()
        {
            // Only notification API entries get a result word in place of their function name.
            // Every other entry keeps FunctionName unchanged. A result outside the three listed
            // values gets the generic notification API text.
            if (LogEntry.IsNotificationApiCall)
            {
                switch (LogEntry.AccessLogResult)
                {
                    case AccessLogResultTypeEnum.Allowed:
                        return Translations.PositiveResult;
                    case AccessLogResultTypeEnum.Rejected:
                        return Translations.NegativeResult;
                    case AccessLogResultTypeEnum.IgnoredDuplicate:
                        return Translations.FilteredResult;
                    default:
                        return CreateEventTextForNotificationApiCall();
                }
            }
            return LogEntry.FunctionName;
        }

        /// <summary>
        /// The checks run in a fixed priority. A notification API entry wins even if it also
        /// carries an action, and an action wins over the smart home and Alexa flags.
        /// </summary>
        private string GetEventText()
        {
            // first we check if its an notification api call
            if (LogEntry.IsNotificationApiCall)
            {
                return CreateEventTextForNotificationApiCall();
            }

            // then we check if its an access event
            if (LogEntry.Action.HasValue)
            {
                return CreateEventTextForAction(LogEntry.Action.Value, LogEntry.ActionType);
            }

            // only if its not an access event then we check if its a smarthome connection
            if (LogEntry.IsSmartHomeConnectionCall)
            {
                return CreateEventTextForSmartHomeConnection();
            }

            // same order shiny push => alexa routines
            if (LogEntry.IsAlexaRoutineNotification)
            {
                return CreateEventTextForAlexaRoutineNotification();
            }

            if (LogEntry.IsRejectedByTimeSchedule)
            {
                return CreateEventTextForTimeScheduleRejection();
            }

            // last illegal case
            return CreateFallbackEventText();
        }

        /// <summary>
        /// A known user's name takes precedence. A digital input without a user is labelled as
        /// such, and anything else is shown as unknown.
        /// </summary>
        private string GetUserText()
        {
            if (LogEntry != null)
            {
                if (LogEntry.UserInfo != null)
                {
                    return LogEntry.UserInfo.Name;
                }
                else if (LogEntry.AccessPropertyType == AccessPropertyTypeEnum.DigitalInput)
                {
                    return Translations.DigitalInput;
                }
            }
            return Translations.Unknown;
        }

        private string GetIdentifierText()
        {
            if (LogEntry != null)
            {
                // on unknown fingerprint fingeridentifier = 0
                if (LogEntry.AccessPropertyType == AccessPropertyTypeEnum.Fingerprint && LogEntry.FingerIdentifier != FingerIdentifier.FingerIdNone)
                {
                    var converter = new FingerIdToFingerConverter();
                    // The `as string` cast yields null if the converter returns something other
                    // than a string.
                    return converter.Convert(LogEntry.FingerIdentifier, typeof(string), null, CultureInfo.CurrentCulture) as string;
                }
                return new TranslationConverter().Convert(LogEntry.AccessPropertyType, typeof(string), null, CultureInfo.CurrentCulture) as string;
            }
            return Translations.Unknown;
        }

        /// <summary>
        /// Create fallback event text.
        /// - No function assigned when user is known but has no function
        /// - finger not recognized when there is no user info (unknown fingerprint)
        /// </summary>
        /// <returns>the message</returns>
        private string CreateFallbackEventText()
        {
            // Reached only when the entry has no action and none of the special flags. A known
            // user therefore means the trigger had no function configured.
            if (LogEntry != null && LogEntry.UserInfo != null)
            {
                return Translations.NoFunctionAssigned;
            }
            else
            {
                return Translations.FingerNotRecognized;
            }
        }

        /// <summary>
        /// Create message for access events.
        /// </summary>
        private string CreateEventTextForAction(int action, int? actionType)
        {
            // AccessLogEventText is formatted with the function name as the first argument and the
            // relay operation word as the second.
            var beginning = LogEntry.FunctionName;
            var result = GetAction(action, actionType);
            var resultMessage = string.Format(Translations.AccessLogEventText, beginning, result);
            return resultMessage;
        }

        /// <summary>
        /// Create message for smart home events.
        /// </summary>
        private string CreateEventTextForSmartHomeConnection()
        {
            var beginning = LogEntry.FunctionName;
            var resultMessage = string.Format(Translations.SmartHomeConnectionLog, beginning);
            return resultMessage;
        }

        /// <summary>
        /// Create message for notification api events.
        /// </summary>
        private string CreateEventTextForNotificationApiCall()
        {
            return Translations.NotificatonApiCallSuccessLog;
        }

        /// <summary>
        /// Create message for alexa routine events.
        /// </summary>
        private string CreateEventTextForAlexaRoutineNotification()
        {
            // A successful routine names the function. A failed one uses a fixed message without
            // it.
            if (HttpHelper.IsSuccessStatusCode(LogEntry.ResponseStatus))
            {
                var beginning = LogEntry.FunctionName;
                var resultMessage = string.Format(Translations.AlexaRoutineNotificationSuccessLog, beginning);
                return resultMessage;
            }
            else
            {
                var resultMessage = Translations.AlexaRoutineNotificationFailedLog;
                return resultMessage;
            }
        }

        private string CreateEventTextForTimeScheduleRejection()
        {
            return Translations.RejectionByTimeSchedule;
        }

        private string GetAction(int action, int? actionType)
        {
            // The raw action number is first mapped to a relay operation, and the wording then
            // depends on how access was made.
            var relayOperation = RelayOperationHelper.GetRelayOperation(action);
            // RFID card actions use activate/deactivate wording. All other types, including a null
            // actionType, use open/close wording.
            if (actionType != null && actionType == (int)AccessPropertyTypeEnum.RfidCard)
            {
                return relayOperation switch
                {
                    RelayOperationEnum.Open => Translations.RelayActivate,
                    RelayOperationEnum.Close => Translations.RelayDeactivate,
                    RelayOperationEnum.OpenClose => Translations.RelayActivateDeactivate,
                    RelayOperationEnum.NoFunction => Translations.RelayNoFunction,
                    _ => string.Empty,
                };
            }
            else
            {
                return relayOperation switch
                {
                    RelayOperationEnum.Open => Translations.RelayOpen,
                    RelayOperationEnum.Close => Translations.RelayClose,
                    RelayOperationEnum.OpenClose => Translations.RelayOpen,
                    RelayOperationEnum.NoFunction => Translations.RelayNoFunction,
                    _ => string.Empty,
                };
            }
        }
    }
}
