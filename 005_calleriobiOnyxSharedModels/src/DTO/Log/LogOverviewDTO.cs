/*
 * Holds one row of a log overview. The row records when the event happened, the access property
 * and point, the device, and flags that mark special calls or outcomes. An encrypted entry can
 * carry its data in EncryptedBlob, in a nested LogOverviewDTO, or in both, and IsEncrypted marks
 * such entries. Most fields are nullable, so a single shape serves many kinds of log.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.Log
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LogOverviewDTO
    {
        public DateTime EventTime { get; set; }
        public AccessPropertyTypeEnum AccessPropertyType { get; set; }
        public ShortUserInfoDTO? UserInfo { get; set; }
        public string? AccessPointName { get; set; }
        public int AccessPointId { get; set; }
        public string? DeviceId { get; set; }
        public int? Action { get; set; }
        public int? ActionType { get; set; }
        public bool IsEncrypted { get; set; }
        public string? EncryptedBlob { get; set; }
        public string? DocumentId {get;set;}
        public string? FunctionName { get; set; }
        public bool IsSmartHomeConnectionCall { get; set; }
        public string? HostName { get; set; }
        public int? ResponseStatus { get; set; }
        public bool IsAlexaRoutineNotification { get; set; }
        public bool IsRejectedByTimeSchedule { get; set; }
        public bool IsNotificationApiCall { get; set; }
        public FingerIdentifier? FingerIdentifier { get; set; }
        /// <summary>
        /// The nested value has the same type as this one, so any code that walks it must stop at
        /// null.
        /// </summary>
        public LogOverviewDTO? EncryptedLog { get; set; }
        public AccessLogResultTypeEnum AccessLogResult { get; set; }
    }
}
