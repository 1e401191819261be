using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// Support Action type.
    /// </summary>
    public enum SupportActionType
    {
        /// <summary>
        /// See <see cref="callerio.biOnyx.Shared.Models.DTO.Support.SupportDataType.BiometricData"/>
        /// </summary>
        CollectBiometricData,
        /// <summary>
        /// See <see cref="callerio.biOnyx.Shared.Models.DTO.Support.SupportDataType.BiometricData"/>
        /// </summary>
        SetRotationAndFlip,
        /// <summary>
        /// FP Device should zip app logs and encrypt it with public key.
        /// </summary>
        CollectAppLogs,
        /// <summary>
        /// Fp Device should receive the encrypted app logs and send it back to WMS2.
        /// </summary>
        SendAppLogs,
    }

    /// <summary>
    /// Class to represent data requests. NOT a list to incorporate check methods. App Logs cannot be requested this way. See <see cref="SendAppLogsToSupportRequestDto"/>
    /// </summary>
    public class SupActionRequestDto
    {
        /// <summary>
        /// What is requested
        /// </summary>
        public SupportActionType ActionType { get; set; }

        /// <summary>
        /// System ID.
        /// </summary>
        public Guid SystemId { get; set; }

        /// <summary>
        /// Start of time range
        /// </summary>
        public DateTime UtcStart { get; set; }

        /// <summary>
        /// End of time range
        /// </summary>
        public DateTime UtcEnd { get; set; }

        /// <summary>
        /// Only set for Set Rotation Action type
        /// </summary>
        public string ActionParameter { get; set; }


        /// <summary>
        /// List of FP Devices. If empty, request is for whole system.
        /// </summary>
        public IEnumerable<string> FpDevices { get; set; }

        /// <summary>
        /// Parameterless constructor for JSON
        /// </summary>
        public SupActionRequestDto() { }
        /// <summary>
        /// Constructor for data requests without rotation
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="sysId"></param>
        /// <param name="utcStart"></param>
        /// <param name="utcEnd"></param>
        /// <param name="fpDevices"></param>
        public SupActionRequestDto(SupportActionType actionType, Guid sysId, DateTime utcStart, DateTime utcEnd, IEnumerable<string> fpDevices = null)
        {
            // Every member of SupportActionType is in the allowed list, so this rejects only
            // integer values cast to the enum that match no member.
            if (!SupportActionTypeHelper.IsAllowed(actionType))
                throw new ArgumentException($"SupActionRequestDto: {nameof(SupportActionType)}[{actionType}] is not allowed.");

            ActionType = actionType;
            SystemId = sysId;
            UtcStart = utcStart;
            UtcEnd = utcEnd;
            // A null device list becomes an empty list, which means the whole system, so later
            // code can enumerate without a null check.
            FpDevices = fpDevices ?? new List<string>();
            ActionParameter = string.Empty;
        }

        /// <summary>
        /// Constructor for data requests with parameter but without time range
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="sysId"></param>
        /// <param name="actionParameter"></param>
        /// <param name="fpDevices"></param>
        public SupActionRequestDto(SupportActionType actionType, Guid sysId, string actionParameter, IEnumerable<string> fpDevices = null)
        {
            // This overload leaves UtcStart and UtcEnd at DateTime.MinValue; equal bounds still
            // pass IsValid, because it accepts UtcEnd equal to UtcStart.
            if (!SupportActionTypeHelper.IsAllowed(actionType))
                throw new ArgumentException($"SupActionRequestDto: {nameof(SupportActionType)}[{actionType}] is not allowed.");

            ActionType = actionType;
            SystemId = sysId;
            FpDevices = fpDevices ?? new List<string>();
            // actionParameter is stored as given, so it can be null, unlike the time-range
            // overload, which sets an empty string.
            ActionParameter = actionParameter;
        }


        /// <summary>
        /// Check data
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // UtcEnd may equal UtcStart here, for example both MinValue when no time range is
            // given; the files request needs a strictly later end.
            return SupportActionTypeHelper.IsAllowed(ActionType) &&
                   SystemId != Guid.Empty &&
                   UtcEnd >= UtcStart;
        }


        /// <summary>
        /// Creates a string formatted: {key1=value1, key2=value2}", key=value pair for all properties.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ActionParameter is not printed.
            return "{" + $"" +
                   $"{nameof(ActionType)}={ActionType}, " +
                   $"{nameof(SystemId)}={SystemId}, " +
                   $"{nameof(UtcStart)}={UtcStart.ToStringIso8601()}, " +
                   $"{nameof(UtcEnd)}={UtcEnd.ToStringIso8601()}, " +
                   $"{nameof(FpDevices)}={CommonHelpers.ToString<string>(FpDevices)}" +
                   "}";
        }
    }


    /// <summary>
    /// Helper for support action type.
    /// </summary>
    public static class SupportActionTypeHelper
    {
        /// <summary>
        /// All allowed support action types.
        /// </summary>
        private static readonly SupportActionType[] AllowedActionTypes = {
            SupportActionType.CollectBiometricData,
            SupportActionType.SetRotationAndFlip,
            SupportActionType.CollectAppLogs,
            SupportActionType.SendAppLogs,
        };


        /// <summary>
        /// Check if given data type is allowed
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static bool IsAllowed(SupportActionType t)
        {
            // This is a linear search over a four-item array, done on every construction and
            // validation.
            return AllowedActionTypes.Contains(t);
        }
    }
}
