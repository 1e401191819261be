/*
 * Static helpers that turn device access-log messages into log and push-notification DTOs.
 * GetTypedMessageContent decodes raw bytes into a typed message, or null. CreateLogOverviewDTO and
 * CreateUnKnowLogOverviewDTO map a message and an access point into a LogOverviewDTO.
 * BuildNotificationDto turns such a log DTO into a notification whose property keys depend on the
 * current UI language. It uses GetSmartHomeConnectionNotifcationMessageText or
 * GetFunctionNotifcationMessageText for the message text, and the latter takes its operation
 * wording from GetFunctionOperationName.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.PushNotification;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1.Filter;
using callerio.biOnyx.Shared.Models.RuleSets;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace callerio.biOnyx.Mobile.Core.AccessLog
{
    public static class AccessLogHelper
    {
        /// <summary>
        /// Marker inside a logged function name; BuildNotificationDto keeps only the text before
        /// its first occurrence, so "Door&lt;op&gt;x" becomes "Door", and a name without it stays
        /// whole.
        /// </summary>
        public const string SeparatorFunctionName = "<op>";

        /// <summary>
        /// A missing user id becomes Guid.Empty, so UserInfo is never null on this path;
        /// BuildNotificationDto reads UserInfo.Name, so DTOs passed there need a non-null UserInfo.
        /// </summary>
        public static LogOverviewDTO CreateLogOverviewDTO(string deviceId, AccessLogMessage message, AccessPointOverviewDTO accessPoint)
        {
            var userInfo = new ShortUserInfoDTO()
            {
                Id = message.UserId ?? Guid.Empty,
                Name = message.UserName
            };

            return CreateUnKnowLogOverviewDTO(deviceId, message, accessPoint, userInfo);
        }

        /// <summary>
        /// A null accessPoint gives id 0 and an empty name. The three call/notification flags each
        /// test for a different OutputType, so at most one of them is true. UserInfo stays null
        /// unless one is passed in.
        /// </summary>
        public static LogOverviewDTO CreateUnKnowLogOverviewDTO(string deviceId, AccessLogMessage message, AccessPointOverviewDTO accessPoint, ShortUserInfoDTO userInfo = null)
        {
            return new LogOverviewDTO
            {
                EventTime = message.Timestamp,
                AccessPropertyType = message.AccessPropertyType,
                DeviceId = deviceId,
                Action = message.Action,
                UserInfo = userInfo,
                IsSmartHomeConnectionCall = message.AccessLogOutputType == OutputType.SmartHomeConnection,
                AccessPointId = accessPoint?.Id ?? 0,
                AccessPointName = accessPoint?.Name ?? string.Empty,
                FunctionName = message.FunctionName,
                HostName = message.HostName,
                ResponseStatus = message.ResponseStatus,
                IsAlexaRoutineNotification = message.AccessLogOutputType == OutputType.AlexaRoutineNotification,
                IsRejectedByTimeSchedule = IsRejectedByTimeSchedule(message.FilterDataTimeWindowResult),
                IsNotificationApiCall = message.AccessLogOutputType == OutputType.NotificationApiCall,
            };
        }

        /// <summary>
        /// Relay functions get activate, deactivate or both texts; any other function type gets
        /// open or close, and ActivateAndDeactivate also shows as open. For example, (Relay,
        /// Deactivate) gives RelayDeactivate and (non-relay, ActivateAndDeactivate) gives
        /// RelayOpen. An operation outside the three cases returns the empty string.
        /// </summary>
        public static string GetFunctionOperationName(FunctionTypeEnum functionType, Shared.Models.DTO.Relay.RelayOperationEnum relayOperation)
        {
            string operation = string.Empty;
            if (functionType == FunctionTypeEnum.Relay)
            {
                // show relay operation
                switch (relayOperation)
                {
                    case Shared.Models.DTO.Relay.RelayOperationEnum.Activate:
                        operation = Translations.RelayActivate;
                        break;
                    case Shared.Models.DTO.Relay.RelayOperationEnum.Deactivate:
                        operation = Translations.RelayDeactivate;
                        break;
                    case Shared.Models.DTO.Relay.RelayOperationEnum.ActivateAndDeactivate:
                        operation = Translations.RelayActivateDeactivate;
                        break;
                }
            }
            else
            {
                switch (relayOperation)
                {
                    case Shared.Models.DTO.Relay.RelayOperationEnum.Activate:
                        operation = Translations.RelayOpen;
                        break;
                    case Shared.Models.DTO.Relay.RelayOperationEnum.Deactivate:
                        operation = Translations.RelayClose;
                        break;
                    case Shared.Models.DTO.Relay.RelayOperationEnum.ActivateAndDeactivate:
                        operation = Translations.RelayOpen;
                        break;
                }
            }
            return operation;
        }

        /// <summary>
        /// Under a UI culture whose two-letter code is "de", the keys are "title_de" and
        /// "message_de"; the title is the log's user name. Id and Timestamp come from
        /// rawNotification, and the category is always DirectInformation.
        /// </summary>
        public static NotificationOverviewDTO BuildNotificationDto(NotificationOverviewDTO rawNotification, LogOverviewDTO logDto, FunctionDetailsShortDTO functionDetails)
        {
            var localizedMessageIdentifier = $"message_{CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}";
            var titleIdentfier = $"title_{CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}";
            var title = logDto.UserInfo.Name;

            FunctionTriggerSourceType functionTriggerSourceType;
            string functionMessage;

            if (logDto.IsSmartHomeConnectionCall)
            {
                functionTriggerSourceType = AccessPropertyTypeEnumToFunctionTriggerSourceType(logDto.AccessPropertyType);
                functionMessage = GetSmartHomeConnectionNotifcationMessageText(logDto);
            }
            else
            {
                if (!string.IsNullOrEmpty(logDto.FunctionName))
                {
                    // This overwrites Name on the caller's functionDetails object; a null or empty
                    // FunctionName leaves the name as it was passed in.
                    functionDetails.Name = logDto.FunctionName.Split(SeparatorFunctionName)[0];
                }

                functionTriggerSourceType = AccessPropertyTypeEnumToFunctionTriggerSourceType(logDto.AccessPropertyType);
                functionMessage = GetFunctionNotifcationMessageText(functionDetails);
            }
            // build push message
            var properties = new System.Collections.Generic.Dictionary<string, string> {
                { titleIdentfier, title },
                { "triggerTyp", functionTriggerSourceType.ToString() },
                { localizedMessageIdentifier, functionMessage },
            };

            return new NotificationOverviewDTO
            {
                Category = NotificationCategoryEnum.DirectInformation,
                Properties = properties,
                Id = rawNotification.Id,
                Timestamp = rawNotification.Timestamp
            };
            
        }

        /// <summary>
        /// Access property types other than the five listed map to
        /// default(FunctionTriggerSourceType), the enum's zero value.
        /// </summary>
        private static FunctionTriggerSourceType AccessPropertyTypeEnumToFunctionTriggerSourceType(AccessPropertyTypeEnum accessPropertyType)
        {
            return accessPropertyType switch
            {
                AccessPropertyTypeEnum.IdentificationMedium => FunctionTriggerSourceType.PassageMedium,
                AccessPropertyTypeEnum.Card => FunctionTriggerSourceType.InWallCard,
                AccessPropertyTypeEnum.Button => FunctionTriggerSourceType.ButtonCloud,
                AccessPropertyTypeEnum.PinCode => FunctionTriggerSourceType.InWallPinCode,
                AccessPropertyTypeEnum.Transponder => FunctionTriggerSourceType.InWallTransponder,
                _ => default,
            };
        }
        /// <summary>
        /// Template slots 0 and 1 get empty text, slot 2 gets the function name and slot 3 gets the
        /// operation text from GetFunctionOperationName.
        /// </summary>
        public static string GetFunctionNotifcationMessageText(FunctionDetailsShortDTO function)
        {
            var messageTemplate = Translations.FunctionNotification;
            var translatedOperation = AccessLogHelper.GetFunctionOperationName(function.Type, function.RelayOperation);
            // remove the user replacement token, because the replacement needs to be done on the phone
            return string.Format(messageTemplate, string.Empty, string.Empty, function.Name, translatedOperation);
        }

        /// <summary>
        /// Only slot 0 is filled, and it uses the full FunctionName without cutting at
        /// SeparatorFunctionName.
        /// </summary>
        public static string GetSmartHomeConnectionNotifcationMessageText(LogOverviewDTO logDto)
        {
            var messageTemplate = Translations.SmartHomeConnectionNotification;
            return string.Format(messageTemplate, logDto.FunctionName);
        }

        /// <summary>
        /// Returns null, after logging the content at critical level, when neither parse succeeds,
        /// so callers must handle null.
        /// </summary>
        public static AccessLogMessageDTOBase GetTypedMessageContent(byte[] rawMessageContent, ILogger logger)
        {
            var rawMessageData = System.Text.Encoding.UTF8.GetString(rawMessageContent);
            // if there are any KK messages after the JSON message end, truncate the string, because it would lead to a "additional text encountered after end of stream" exception
            int idx = rawMessageData.IndexOf('\0');
            // Only a NUL after the first character truncates; a NUL at index 0 leaves the string
            // as it is.
            if (idx > 0)
                rawMessageData = rawMessageData.Substring(0, idx);

            AccessLogMessageDTOBase messageContent = null;
            try
            {
                // A JSON array gives its first element. An empty array or a single object throws
                // here and falls through to the single-object parse.
                messageContent = JsonConvert.DeserializeObject<AccessLogMessageDTOBase[]>(rawMessageData)[0];
            } 
            catch (Exception)
            {
                try
                {
                    messageContent = JsonConvert.DeserializeObject<AccessLogMessageDTOBase>(rawMessageData);
                }
                catch (Exception exception)
                {
                    logger.LogCritical(exception, "GetTypedMessageContent: not a valid [AccessLogMessageDTOBase] object. Content[" + rawMessageData + "]");
                }
            }

            return messageContent;
        }

        /// <summary>
        /// Three filter results count as a schedule rejection; every other value gives false.
        /// </summary>
        public static bool IsRejectedByTimeSchedule(AccessLogFilterDataTimeWindowResult result)
        {
            return result switch
            {
                AccessLogFilterDataTimeWindowResult.OutsideOfConfiguredTimeWindow => true,
                AccessLogFilterDataTimeWindowResult.OutsideOfDateValidity => true,
                AccessLogFilterDataTimeWindowResult.TimeAccessBlacklisted => true,
                _ => false
            };
        }
    }
}
