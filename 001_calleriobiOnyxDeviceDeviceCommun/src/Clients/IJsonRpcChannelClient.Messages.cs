/*
 * Declares the device commands whose arguments or results are message types shared with the wider
 * system: actions, web hooks, factory reset, the certificate-signing replies, enrollment,
 * temporary access, status, sensor settings and rule logic. JsonRpcChannelClient implements each
 * one by filling a command object and awaiting the single reply. Where a command comes as a pair,
 * the token-only overload forwards to the authToken one with null, so both send the same request.
 * The enrollment state query is offered twice, once returning the bare result and once returning
 * the whole reply envelope.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.BaseCommandData;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAccessPropertyEnrollmentState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetActiveRuleLogic;
using callerio.biOnyx.Shared.Easemate;
using callerio.biOnyx.Shared.Models.CommandsData.ExecApiCall;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using callerio.biOnyx.Shared.Models.IoT.Messages.Device.Management;
using callerio.biOnyx.Shared.Models.IoT.Messages.Device.State;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Remove.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses;
using callerio.biOnyx.Shared.Models.JsonRpc.CertificateSigning;
using callerio.biOnyx.Shared.Models.RuleSets.Serialization;

namespace callerio.biOnyx.Device.DeviceCommunication.Clients
{
    /// <summary>
    /// The commands whose arguments or replies are shared message types.
    /// </summary>
    public partial interface IJsonRpcChannelClient
    {
        Task<BaseDmiCallResponse> ExecuteActionAsync(int actionId, CancellationToken token = default);

        Task<BaseDmiCallResponse> ExecuteActionAsync(int actionId, string authToken, CancellationToken token = default);

        Task<ExecApiCallCommandResultDto> ExecuteFunctionWebhookAsync(FunctionWebhookDefinitionDTO functionWebhookDefinitionDto, CancellationToken token = default);

        Task<FactoryResetResponse> FactoryResetAsync(string deviceId, CancellationToken token = default);

        Task<FactoryResetResponse> FactoryResetAsync(string deviceId, string authToken, CancellationToken token = default);

        /// <summary>
        /// In JsonRpcChannelClient, this method and SetCertificateAsync return true as soon as the
        /// request completes; no path there returns false, so the bool carries no failure
        /// information.
        /// </summary>
        Task<bool> NotifyCsrForbiddenAsync(NotifyCsrForbiddenParams args, CancellationToken token = default);

        Task<bool> SetCertificateAsync(SetCertificateParams args, CancellationToken token = default);

        /// <summary>
        /// sessionId and fingerId are nullable and reach the device as given; the implementation
        /// also switches notifications on for every enrollment it starts.
        /// </summary>
        Task<EnrollmentResponse> StartEnrollmentAsync(Guid accessPropertyId, int? sessionId, int? fingerId, CancellationToken token = default);

        Task<EnrollmentResponse> StartEnrollmentAsync(Guid accessPropertyId, int? sessionId, int? fingerId, string authToken, CancellationToken token = default);

        Task<RemoveTemporaryAccessResponse> RemoveTemporaryAccessAsync(uint accessId, CancellationToken token = default);

        /// <summary>
        /// The span is relative: the implementation adds it to the current UTC time when the
        /// command is built, not when the device receives it.
        /// </summary>
        Task<UnlockTemporaryAccessResponse> UnlockTemporaryAccessAsync(UnlockProfile profile, TimeSpan unlockForTimeSpan, CancellationToken token = default);

        Task<GetStatusResponse> GetStatusAsync(string authToken = null, CancellationToken token = default);

        Task<ExecApiCallCommandResultDto> EnableFingerImageTransmissionAsync(DateTime validUntil, CancellationToken token = default);

        Task<ExecApiCallCommandResultDto> SetSensorRotationAndFlipAsync(ImageFlipRotation rotationAndFlip, CancellationToken token = default);

        /// <summary>
        /// expectedRuleVersionId goes out next to the new version id as the last one; a null value
        /// is passed through unchanged.
        /// </summary>
        Task<bool> SetRuleLogicAsync(RuleSetDto ruleSet, string newRuleVersionId, string expectedRuleVersionId = null, string authToken = null, CancellationToken token = default);

        /// <summary>
        /// Returns the active rule version; successfullyParsed is false if the rule logic that came
        /// with it could not be read (the version id is still set).
        /// </summary>
        Task<(GetActiveRuleLogicResult result, bool successfullyParsed)> GetActiveRuleLogicIdAsync(bool includeRuleLogic = false, string authToken = null, CancellationToken token = default);

        /// <summary>
        /// Unlike most commands here, authToken has no default on both enrollment state variants
        /// and has to be passed, even as null.
        /// </summary>
        Task<GetAccessPropertyEnrollmentStateResponseDto> GetAccessPropertyEnrollmentStateAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default);

        /// <summary>
        /// Like <see cref="GetAccessPropertyEnrollmentStateAsync"/>, but hands back the reply
        /// envelope instead of throwing on an error reply.
        /// </summary>
        Task<ResultDto<GetAccessPropertyEnrollmentStateResponseDto>> TryGetAccessPropertyEnrollmentStateAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default);
    }
}
