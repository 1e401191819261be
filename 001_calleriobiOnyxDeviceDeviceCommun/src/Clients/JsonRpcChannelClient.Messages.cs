/*
 * Implements the commands declared with shared message types. Each method fills a command DTO from
 * its arguments, chooses DefaultTimeout or LongTimeout, and hands the DTO to RunCommandAsync from
 * JsonRpcChannelClientBase, returning the typed result. The token-only overloads forward to the
 * authToken ones with null, so both share one command-building path. Times sent to the device are
 * UTC strings in CommandDateFormat. GetActiveRuleLogicIdAsync reads the reply as raw JSON so that
 * a rule logic that fails to deserialize still yields its version id.
 * TryGetAccessPropertyEnrollmentStateAsync asks for the whole reply envelope instead of the result
 * alone.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.BaseCommandData;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.EnableFingerImageTransmission;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.FactoryReset;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAccessPropertyEnrollmentState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetActiveRuleLogic;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetStatus;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.NotifyCsrForbidden;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetCertificate;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetRuleLogic;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSensorRotationAndFlip;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartEnrollment;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.TemporaryAccess.Remove;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.TemporaryAccess.Unlock;
using callerio.biOnyx.Shared.Easemate;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using callerio.biOnyx.Shared.Models.CommandsData.ExecAction;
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
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Device.DeviceCommunication.Clients
{
    /// <summary>
    /// The commands whose arguments or replies are shared message types.
    /// </summary>
    public partial class JsonRpcChannelClient
    {
        public Task<BaseDmiCallResponse> ExecuteActionAsync(int actionId, CancellationToken token = default)
        {
            // Forwards with a null authToken so both overloads build the same command.
            return ExecuteActionAsync(actionId, null, token);
        }

        /// <summary>
        /// authToken is copied onto the command as AuthToken; a null value is passed through
        /// unchanged.
        /// </summary>
        public Task<BaseDmiCallResponse> ExecuteActionAsync(int actionId, string authToken = null, CancellationToken token = default)
        {
            var command = new ExecActionCommandDto
            {
                AuthToken = authToken,
                Params = new callerio.biOnyx.Shared.Models.CommandsData.ExecAction.Params { ActionId = actionId },
            };
            // Actions wait DefaultTimeout, 10 seconds.
            return RunCommandAsync<BaseDmiCallResponse>(command, DefaultTimeout, token);
        }

        /// <summary>
        /// Has the device make the web hook's HTTP call; the pinned certificate travels as its
        /// public key hash.
        /// </summary>
        public Task<ExecApiCallCommandResultDto> ExecuteFunctionWebhookAsync(FunctionWebhookDefinitionDTO functionWebhookDefinitionDto, CancellationToken token = default)
        {
            // Copies the web hook definition field by field into the API call the device will run;
            // only the pinned certificate is derived through GetPinnedCertificateThumbprint
            // instead of copied, and no auth token is attached.
            var apiCall = new ApiCallDTO
            {
                Method = functionWebhookDefinitionDto.Method,
                Url = functionWebhookDefinitionDto.Url,
                Body = functionWebhookDefinitionDto.Body,
                SecurityLevel = functionWebhookDefinitionDto.SecurityLevel,
                PinnedCertificateThumbprint = functionWebhookDefinitionDto.GetPinnedCertificateThumbprint(),
                Timeout = functionWebhookDefinitionDto.Timeout,
                AdditionalHttpHeaders = functionWebhookDefinitionDto.AdditionalHttpHeaders,
                Authentication = functionWebhookDefinitionDto.Authentication,
            };
            // The command waits up to LongTimeout, 30 seconds, so that window also has to hold the
            // device's own call before it answers.
            return RunCommandAsync<ExecApiCallCommandResultDto>(new ExecApiCallCommandDto(new ParamsDto(apiCall)), LongTimeout, token);
        }

        public Task<FactoryResetResponse> FactoryResetAsync(string deviceId, CancellationToken token = default)
        {
            // Forwards with a null authToken so both overloads build the same reset command.
            return FactoryResetAsync(deviceId, null, token);
        }

        public Task<FactoryResetResponse> FactoryResetAsync(string deviceId, string authToken = null, CancellationToken token = default)
        {
            var command = new FactoryResetCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.FactoryReset.Params { DeviceId = deviceId },
            };
            // Factory reset waits LongTimeout rather than the default.
            return RunCommandAsync<FactoryResetResponse>(command, LongTimeout, token);
        }

        public async Task<bool> NotifyCsrForbiddenAsync(NotifyCsrForbiddenParams args, CancellationToken token = default)
        {
            var command = new NotifyCsrForbiddenCommandDto
            {
                Params = new CommandsData.NotifyCsrForbidden.Params
                {
                    SessionId = args.SessionId,
                    ErrorCode = args.ErrorCode,
                    ErrorReason = args.ErrorReason,
                },
            };
            // The reply's result is not read; the method returns true only because the awaited
            // call completed without throwing.
            await RunCommandAsync(command, DefaultTimeout, token).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// args must be non-null because its members are read directly; Certificate on the args
        /// maps to CertificateChain in the params.
        /// </summary>
        public async Task<bool> SetCertificateAsync(SetCertificateParams args, CancellationToken token = default)
        {
            var command = new SetCertificateCommandDto
            {
                Params = new CommandsData.SetCertificate.Params
                {
                    SessionId = args.SessionId,
                    CertificateChain = args.Certificate,
                },
            };
            await RunCommandAsync(command, DefaultTimeout, token).ConfigureAwait(false);
            return true;
        }

        public Task<EnrollmentResponse> StartEnrollmentAsync(Guid accessPropertyId, int? sessionId, int? fingerId, CancellationToken token = default)
        {
            // Forwards with a null authToken so both overloads build the same enrollment command.
            return StartEnrollmentAsync(accessPropertyId, sessionId, fingerId, null, token);
        }

        /// <summary>
        /// Starts enrolling a finger; the device reports the progress on the enrollment
        /// notification channel.
        /// </summary>
        public Task<EnrollmentResponse> StartEnrollmentAsync(Guid accessPropertyId, int? sessionId, int? fingerId, string authToken = null, CancellationToken token = default)
        {
            // EnableNotifications is fixed to true; nothing in the signature lets a caller turn it
            // off.
            var command = new StartEnrollmentCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.StartEnrollment.Params
                {
                    AccessPropertyId = accessPropertyId,
                    SessionId = sessionId,
                    FingerId = fingerId,
                    EnableNotifications = true,
                },
            };
            // Enrollment waits LongTimeout.
            return RunCommandAsync<EnrollmentResponse>(command, LongTimeout, token);
        }

        public Task<RemoveTemporaryAccessResponse> RemoveTemporaryAccessAsync(uint accessId, CancellationToken token = default)
        {
            // No auth token is attached, and there is no overload that takes one.
            var command = new RemoveTemporaryAccessCommandDto
            {
                Params = new CommandsData.TemporaryAccess.Remove.Params { AccessId = accessId },
            };
            return RunCommandAsync<RemoveTemporaryAccessResponse>(command, DefaultTimeout, token);
        }

        /// <summary>
        /// Unlocks with the profile until now plus the given span (UTC); each unlock gets a new
        /// random key.
        /// </summary>
        public Task<UnlockTemporaryAccessResponse> UnlockTemporaryAccessAsync(UnlockProfile profile, TimeSpan unlockForTimeSpan, CancellationToken token = default)
        {
            // Example: called at 12:00:00 UTC with 15 minutes, UnlockUntil is 12:15:00 UTC written
            // in CommandDateFormat, and the 16 random bytes become a 24-character Base64 string
            // with two padding characters.
            var command = new UnlockTemporaryAccessCommandDto
            {
                Params = new CommandsData.TemporaryAccess.Unlock.Params
                {
                    UnlockUntil = DateTime.UtcNow.Add(unlockForTimeSpan).ToString(CommandDateFormat),
                    TemporaryKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16)),
                    Profile = profile,
                },
            };
            return RunCommandAsync<UnlockTemporaryAccessResponse>(command, DefaultTimeout, token);
        }

        public Task<GetStatusResponse> GetStatusAsync(string authToken = null, CancellationToken token = default)
        {
            // GetStatus has no params; only the optional token is set.
            return RunCommandAsync<GetStatusResponse>(new GetStatusCommandDto { AuthToken = authToken }, DefaultTimeout, token);
        }

        public Task<ExecApiCallCommandResultDto> EnableFingerImageTransmissionAsync(DateTime validUntil, CancellationToken token = default)
        {
            // Enable is fixed to true. validUntil is converted to UTC first: a Local value of
            // 14:00 at UTC+2 is sent as 12:00, and an Unspecified value is treated as local by
            // ToUniversalTime.
            var command = new EnableFingerImageTransmissionDto
            {
                Params = new CommandsData.EnableFingerImageTransmission.Params
                {
                    Enable = true,
                    ValidUntil = validUntil.ToUniversalTime().ToString(CommandDateFormat),
                },
            };
            return RunCommandAsync<ExecApiCallCommandResultDto>(command, DefaultTimeout, token);
        }

        public Task<ExecApiCallCommandResultDto> SetSensorRotationAndFlipAsync(ImageFlipRotation rotationAndFlip, CancellationToken token = default)
        {
            // The enum goes out as its integer value, so renumbering the enum changes what the
            // device receives.
            var command = new SetSensorRotationAndFlipDto
            {
                Params = new CommandsData.SetSensorRotationAndFlip.Params { ImgRotFlip = (int)rotationAndFlip },
            };
            return RunCommandAsync<ExecApiCallCommandResultDto>(command, DefaultTimeout, token);
        }

        public async Task<bool> SetRuleLogicAsync(RuleSetDto ruleSet, string newRuleVersionId, string expectedRuleVersionId = null, string authToken = null, CancellationToken token = default)
        {
            // expectedRuleVersionId is sent as LastRuleVersionId next to the new RuleVersionId; a
            // null value is passed through.
            var command = new SetRuleLogicDto
            {
                AuthToken = authToken,
                Params = new CommandsData.SetRuleLogic.Params
                {
                    RuleLogic = ruleSet,
                    RuleVersionId = newRuleVersionId,
                    LastRuleVersionId = expectedRuleVersionId,
                },
            };
            // Waits LongTimeout; true is returned once the call completes without throwing, and
            // the reply's result is ignored.
            await RunCommandAsync(command, LongTimeout, token).ConfigureAwait(false);
            return true;
        }

        public async Task<(GetActiveRuleLogicResult result, bool successfullyParsed)> GetActiveRuleLogicIdAsync(bool includeRuleLogic = false, string authToken = null, CancellationToken token = default)
        {
            var command = new GetActiveRuleLogicDto
            {
                AuthToken = authToken,
                Params = new CommandsData.GetActiveRuleLogic.Params { IncludeRuleLogic = includeRuleLogic },
            };
            // The result is taken as a raw JToken so the typed parse can be tried here and a
            // partial answer kept when it fails.
            var reply = await RunCommandAsync<JToken>(command, DefaultTimeout, token).ConfigureAwait(false);
            // A null result or any non-object result (array, string, number) yields (null, false),
            // so callers have to check result for null before reading it.
            if (reply == null || reply.Type != JTokenType.Object)
            {
                return (null, false);
            }

            try
            {
                // Full deserialization, including the rule logic when includeRuleLogic asked for
                // it.
                return (reply.ToObject<GetActiveRuleLogicResult>(), true);
            }
            catch (Exception)
            {
                // The rule logic could not be read; the version id alone still tells what is active.
                return (new GetActiveRuleLogicResult { RuleVersionId = reply.Value<string>("ruleVersionId") }, false);
            }
        }

        /// <summary>
        /// Builds the one command used by both enrollment state variants below, so the throwing and
        /// the envelope-returning forms send identical requests.
        /// </summary>
        private static GetAccessPropertyEnrollmentStateCommandDto CreateGetAccessPropertyEnrollmentStateCommand(Guid accessPropertyId, int sessionId, string authToken)
        {
            return new GetAccessPropertyEnrollmentStateCommandDto
            {
                AuthToken = authToken,
                Params = new GetAccessPropertyEnrollmentStateParamsDto { AccessPropertyId = accessPropertyId, SessionId = sessionId },
            };
        }

        public Task<GetAccessPropertyEnrollmentStateResponseDto> GetAccessPropertyEnrollmentStateAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default)
        {
            return RunCommandAsync<GetAccessPropertyEnrollmentStateResponseDto>(
                CreateGetAccessPropertyEnrollmentStateCommand(accessPropertyId, sessionId, authToken), DefaultTimeout, token);
        }

        public Task<ResultDto<GetAccessPropertyEnrollmentStateResponseDto>> TryGetAccessPropertyEnrollmentStateAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default)
        {
            // The two-type RunCommandAsync overload is asked for ResultDto<...> as a whole, so the
            // caller reads IsSuccess and Error on the envelope itself.
            return RunCommandAsync<BaseCommandDto, ResultDto<GetAccessPropertyEnrollmentStateResponseDto>>(
                CreateGetAccessPropertyEnrollmentStateCommand(accessPropertyId, sessionId, authToken), DefaultTimeout, token);
        }
    }
}
