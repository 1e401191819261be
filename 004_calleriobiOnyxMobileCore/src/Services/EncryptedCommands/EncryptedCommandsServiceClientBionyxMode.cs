/*
 * Every public command works the same way: it gets a JSON-RPC channel client for one device and
 * hands that client the call's arguments and cancellation token. The client is looked up by
 * firmware app API version and device id. Most commands take the version from the caller.
 * Enrollment, finger image transmission, sensor rotation and signalization take an
 * IDeviceServiceClient instead and ask it for the version first. The only state is the injected
 * client provider, so calls do not depend on each other and need no set order.
 */
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSignalizationSetting;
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
using callerio.biOnyx.Mobile.Core.JsonRpcChannelClientProvider;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.EncryptedCommands
{
    /// <summary>
    /// Sends each command to the device through the cloud: a JSON-RPC client over the backend's
    /// direct-method route, encrypted with the system key, for the device's firmware app API
    /// version. Where only the device service client is given, the version is read from it.
    /// </summary>
    public class EncryptedCommandsServiceClientBionyxMode : IEncryptedCommandsServiceClient
    {
        /// <summary>
        /// Supplies a channel client for each call; the client is not kept between calls.
        /// </summary>
        private readonly IJsonRpcChannelClientProvider jsonRpcChannelClientProvider;

        /// <summary>
        /// A null provider fails here rather than on the first command.
        /// </summary>
        public EncryptedCommandsServiceClientBionyxMode(IJsonRpcChannelClientProvider jsonRpcChannelClientProvider)
        {
            this.jsonRpcChannelClientProvider = jsonRpcChannelClientProvider ?? throw new ArgumentNullException(nameof(jsonRpcChannelClientProvider));
        }

        /// <summary>
        /// The device id is used twice: once to choose the channel and once as an argument of the
        /// factory reset call itself.
        /// </summary>
        public async Task<FactoryResetResponse> FactoryResetAsync(int firmwareAppApiVersion, string deviceId, CancellationToken token = default)
        {
            var client = await GetClientAsync(firmwareAppApiVersion, deviceId).ConfigureAwait(false);
            return await client.FactoryResetAsync(deviceId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// The profile and duration go to the device unchanged; the response type is whatever that
        /// client returns for the unlock.
        /// </summary>
        public async Task<UnlockTemporaryAccessResponse> UnlockTemporaryAccessAsync(int firmwareAppApiVersion, string deviceId, UnlockProfile profile, TimeSpan unlockForTimeSpan, CancellationToken token = default)
        {
            var client = await GetClientAsync(firmwareAppApiVersion, deviceId).ConfigureAwait(false);
            return await client.UnlockTemporaryAccessAsync(profile, unlockForTimeSpan, token).ConfigureAwait(false);
        }

        /// <summary>
        /// The access id names the temporary access to remove, as handed out by an earlier unlock
        /// on the device.
        /// </summary>
        public async Task<RemoveTemporaryAccessResponse> RemoveTemporaryAccessAsync(int firmwareAppApiVersion, string deviceId, uint accessId, CancellationToken token = default)
        {
            var client = await GetClientAsync(firmwareAppApiVersion, deviceId).ConfigureAwait(false);
            return await client.RemoveTemporaryAccessAsync(accessId, token).ConfigureAwait(false);
        }

        public async Task<BaseDmiCallResponse> ExecuteActionAsync(int firmwareAppApiVersion, string deviceId, int actionId, CancellationToken token = default)
        {
            var client = await GetClientAsync(firmwareAppApiVersion, deviceId).ConfigureAwait(false);
            return await client.ExecuteActionAsync(actionId, token).ConfigureAwait(false);
        }

        public async Task<ExecApiCallCommandResultDto> ExecuteFunctionWebhookAsync(int firmwareAppApiVersion, string deviceId, FunctionWebhookDefinitionDTO functionWebhookDefinition, CancellationToken token = default)
        {
            var client = await GetClientAsync(firmwareAppApiVersion, deviceId).ConfigureAwait(false);
            return await client.ExecuteFunctionWebhookAsync(functionWebhookDefinition, token).ConfigureAwait(false);
        }

        /// <summary>
        /// The enrollment request is split into separate arguments. FingerId is cast to a nullable
        /// int, so the call still carries a value, possibly null, when no finger is given.
        /// </summary>
        public async Task<EnrollmentResponse> StartEnrollmentAsync(IDeviceServiceClient deviceServiceClient, string deviceId, StartEnrollmentRequestDTO request, CancellationToken token = default)
        {
            var client = await GetClientAsync(deviceServiceClient, deviceId).ConfigureAwait(false);
            return await client.StartEnrollmentAsync(request.AccessPropertyId, request.SessionId, (int?)request.FingerId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// The device is told how long to allow finger images, as an absolute time rather than a
        /// duration.
        /// </summary>
        public async Task<ExecApiCallCommandResultDto> EnableFingerImageTransmissionAsync(IDeviceServiceClient deviceServiceClient, string deviceId, DateTime validUntil, CancellationToken token = default)
        {
            var client = await GetClientAsync(deviceServiceClient, deviceId).ConfigureAwait(false);
            return await client.EnableFingerImageTransmissionAsync(validUntil, token).ConfigureAwait(false);
        }

        public async Task<ExecApiCallCommandResultDto> SetSensorRotationAndFlipAsync(IDeviceServiceClient deviceServiceClient, string deviceId, ImageFlipRotation rotationAndFlip, CancellationToken token = default)
        {
            var client = await GetClientAsync(deviceServiceClient, deviceId).ConfigureAwait(false);
            return await client.SetSensorRotationAndFlipAsync(rotationAndFlip, token).ConfigureAwait(false);
        }

        /// <summary>
        /// The null first argument goes to the client's status call as is; only the cancellation
        /// token is set.
        /// </summary>
        public async Task<GetStatusResponse> GetStatusAsync(int firmwareAppApiVersion, string deviceId, CancellationToken token = default)
        {
            var client = await GetClientAsync(firmwareAppApiVersion, deviceId).ConfigureAwait(false);
            return await client.GetStatusAsync(null, token).ConfigureAwait(false);
        }

        /// <summary>
        /// The state and brightness are packed into one argument object here; the boolean result is
        /// the device client's answer, passed back unchanged.
        /// </summary>
        public async Task<bool> SetSignalizationSettingAsync(IDeviceServiceClient deviceServiceClient, string deviceId, SignalingState state, uint brightnessPercent, CancellationToken token = default)
        {
            var client = await GetClientAsync(deviceServiceClient, deviceId).ConfigureAwait(false);
            return await client.SetSignalizationSettingAsync(new SetSignalizationSettingArgs(state, brightnessPercent), token).ConfigureAwait(false);
        }

        /// <summary>
        /// The expected rule version and the auth token default to null and are passed through
        /// unchanged; any check against the expected version is left to the device client.
        /// </summary>
        public async Task<bool> SetRuleLogicAsync(int firmwareAppApiVersion, string deviceId, RuleSetDto ruleSet, string newRuleVersionId, string expectedRuleVersionId = null, string authToken = null, CancellationToken token = default)
        {
            var client = await GetClientAsync(firmwareAppApiVersion, deviceId).ConfigureAwait(false);
            return await client.SetRuleLogicAsync(ruleSet, newRuleVersionId, expectedRuleVersionId, authToken, token).ConfigureAwait(false);
        }

        public async Task<bool> SetTimezoneAsync(int firmwareAppApiVersion, string deviceId, string timezone, string authToken = null, CancellationToken token = default)
        {
            var client = await GetClientAsync(firmwareAppApiVersion, deviceId).ConfigureAwait(false);
            return await client.SetTimezoneAsync(timezone, authToken, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Forwards straight to the provider, without awaiting, so its task and any exception it
        /// carries reach the caller as they are.
        /// </summary>
        private Task<IJsonRpcChannelClient> GetClientAsync(int firmwareAppApiVersion, string deviceId)
        {
            return jsonRpcChannelClientProvider.GetClientAsync(firmwareAppApiVersion, deviceId);
        }

        /// <summary>
        /// This class keeps no copy of the version, so every command on this path first asks the
        /// device service client for it and then needs a second lookup for the channel.
        /// </summary>
        private async Task<IJsonRpcChannelClient> GetClientAsync(IDeviceServiceClient deviceServiceClient, string deviceId)
        {
            var deviceVersion = await deviceServiceClient.GetDeviceVersionAsync(deviceId).ConfigureAwait(false);
            return await GetClientAsync(deviceVersion.FirmwareAppApiVersion, deviceId).ConfigureAwait(false);
        }
    }
}
