/*
 * Declares asynchronous commands for a single device, addressed by id. Each returns a typed
 * response or a bool, and each takes an optional CancellationToken. Most take the firmware app API
 * version as an int first. Enrollment, finger image transmission, sensor rotation and
 * signalization instead take an IDeviceServiceClient and no version number.
 */
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Shared.Easemate;
using callerio.biOnyx.Shared.Models.CommandsData.ExecApiCall;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using callerio.biOnyx.Shared.Models.IoT.Messages.Device.Management;
using callerio.biOnyx.Shared.Models.IoT.Messages.Device.State;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Remove.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses;
using callerio.biOnyx.Shared.Models.RuleSets.Serialization;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.EncryptedCommands
{
    public interface IEncryptedCommandsServiceClient
    {
        /// <summary>
        /// The token defaults to default(CancellationToken), which is never cancelled, so a call
        /// that omits it cannot be cancelled through this parameter.
        /// </summary>
        Task<FactoryResetResponse> FactoryResetAsync(int firmwareAppApiVersion, string deviceId, CancellationToken token = default);

        /// <summary>
        /// Triggers a temporary unlock on a lockable device.
        /// </summary>
        /// <param name="unlockForTimeSpan">The intended duration of the unlock state. 17 bits time so up to ~36 hours.</param>
        Task<UnlockTemporaryAccessResponse> UnlockTemporaryAccessAsync(
            int firmwareAppApiVersion, string deviceId,
            UnlockProfile profile,
            TimeSpan unlockForTimeSpan, CancellationToken token = default);

        /// <summary>
        /// accessId is a uint, so it cannot carry negative values.
        /// </summary>
        Task<RemoveTemporaryAccessResponse> RemoveTemporaryAccessAsync(
            int firmwareAppApiVersion, string deviceId,
            uint accessId, CancellationToken token = default);

        /// <summary>
        /// Returns the base BaseDmiCallResponse type rather than a response specific to this
        /// command.
        /// </summary>
        Task<BaseDmiCallResponse> ExecuteActionAsync(
            int firmwareAppApiVersion,
            string deviceId,
            int actionId,
            CancellationToken token = default);

        /// <summary>
        /// Returns ExecApiCallCommandResultDto, the same result type as the finger image
        /// transmission and sensor rotation calls.
        /// </summary>
        Task<ExecApiCallCommandResultDto> ExecuteFunctionWebhookAsync(
            int firmwareAppApiVersion,
            string deviceId, FunctionWebhookDefinitionDTO functionWebhookDefinition,
            CancellationToken token = default);

        /// <summary>
        /// Like the three other calls that take a device service client, this one has no firmware
        /// version parameter.
        /// </summary>
        Task<EnrollmentResponse> StartEnrollmentAsync(
            IDeviceServiceClient deviceServiceClient,
            string deviceId, StartEnrollmentRequestDTO request,
            CancellationToken token = default);

        /// <summary>
        /// validUntil is a DateTime, and this signature does not fix its Kind (local, UTC or
        /// unspecified), so callers and the implementation must agree on it.
        /// </summary>
        Task<ExecApiCallCommandResultDto> EnableFingerImageTransmissionAsync(
            IDeviceServiceClient deviceServiceClient, 
            string deviceId, DateTime validUntil, CancellationToken token = default);

        /// <summary>
        /// Rotation and flip travel together as one ImageFlipRotation value.
        /// </summary>
        Task<ExecApiCallCommandResultDto> SetSensorRotationAndFlipAsync(
            IDeviceServiceClient deviceServiceClient,
            string deviceId, ImageFlipRotation rotationAndFlip, CancellationToken token = default);

        Task<GetStatusResponse> GetStatusAsync(
            int firmwareAppApiVersion,
            string deviceId, CancellationToken token = default);

        /// <summary>
        /// brightnessPercent is a uint, so it cannot be negative, but nothing in the signature
        /// limits it to 100.
        /// </summary>
        Task<bool> SetSignalizationSettingAsync(IDeviceServiceClient deviceServiceClient,
            string deviceId, SignalingState state, uint brightnessPercent, CancellationToken token = default);

        /// <summary>
        /// Only newRuleVersionId is required. expectedRuleVersionId and authToken default to null,
        /// so a call that omits them passes no expected version and no token.
        /// </summary>
        Task<bool> SetRuleLogicAsync(int firmwareAppApiVersion, string deviceId, RuleSetDto ruleSet,
            string newRuleVersionId, string expectedRuleVersionId = null, string authToken = null,
            CancellationToken token = default);

        /// <summary>
        /// authToken is optional and defaults to null. Unlike the SetTimezoneAsync in the device
        /// service client, this one also accepts a CancellationToken.
        /// </summary>
        Task<bool> SetTimezoneAsync(int firmwareAppApiVersion, string deviceId, string timezone, string authToken = null,
            CancellationToken token = default);
    }
}
