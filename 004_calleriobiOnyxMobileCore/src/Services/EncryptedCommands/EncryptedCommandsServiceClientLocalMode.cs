/*
 * Runs the device commands of local mode by forwarding each call to the JSON-RPC client of the app
 * state's current device connection. The connection, the state synchronizer and its access token
 * are all read again on every call, so each command uses whatever is current at that moment and
 * nothing is cached here. Of the device ids, only factory reset passes one on. Some commands carry
 * the synchronizer's token and some carry none, while rule logic and timezone let the caller
 * supply their own.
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
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.Services.Common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.EncryptedCommands
{
    /// <summary>
    /// Local mode: the commands go straight to the connected device over Bluetooth (its own
    /// connection is secured), with the access token of the local-mode state. The firmware
    /// version and device service client that the cloud path needs are not used.
    /// </summary>
    public class EncryptedCommandsServiceClientLocalMode : IEncryptedCommandsServiceClient
    {
        private readonly IAppStateService appStateService;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;

        /// <summary>
        /// Asks the provider each time, so if the provider starts handing out a different
        /// synchronizer, the next command picks it up.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;

        /// <summary>
        /// Nothing here checks for a connection, so callers must make sure one is current before
        /// sending a command.
        /// </summary>
        private IJsonRpcChannelClient JsonRpcClient => appStateService.CurrentDeviceConnection.JsonRpcClient;

        /// <summary>
        /// Null when the synchronizer has no token; that null is then passed to the device as is.
        /// </summary>
        private string AccessToken => StateSynchronizer.AccessToken?.Value;

        public EncryptedCommandsServiceClientLocalMode(IAppStateService appStateService,
            IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider)
        {
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
        }

        /// <summary>
        /// The device id goes to the device along with the token; the firmware API version is
        /// dropped.
        /// </summary>
        public Task<FactoryResetResponse> FactoryResetAsync(int firmwareAppApiVersion, string deviceId, CancellationToken token = default)
            => JsonRpcClient.FactoryResetAsync(deviceId, AccessToken, token);

        /// <summary>
        /// No access token is sent with this command, only the profile and the duration.
        /// </summary>
        public Task<UnlockTemporaryAccessResponse> UnlockTemporaryAccessAsync(int firmwareAppApiVersion, string deviceId, UnlockProfile profile, TimeSpan unlockForTimeSpan, CancellationToken token = default)
            => JsonRpcClient.UnlockTemporaryAccessAsync(profile, unlockForTimeSpan, token);

        /// <summary>
        /// Only the access id reaches the device; no token is added.
        /// </summary>
        public Task<RemoveTemporaryAccessResponse> RemoveTemporaryAccessAsync(int firmwareAppApiVersion, string deviceId, uint accessId, CancellationToken token = default)
            => JsonRpcClient.RemoveTemporaryAccessAsync(accessId, token);

        /// <summary>
        /// The action id and the token are sent; the device id is dropped.
        /// </summary>
        public Task<BaseDmiCallResponse> ExecuteActionAsync(int firmwareAppApiVersion, string deviceId, int actionId, CancellationToken token = default)
            => JsonRpcClient.ExecuteActionAsync(actionId, AccessToken, token);

        public Task<ExecApiCallCommandResultDto> ExecuteFunctionWebhookAsync(int firmwareAppApiVersion, string deviceId, FunctionWebhookDefinitionDTO functionWebhookDefinition, CancellationToken token = default)
            => JsonRpcClient.ExecuteFunctionWebhookAsync(functionWebhookDefinition, token);

        /// <summary>
        /// Only four fields of the request are sent, along with the token; the finger id is cast to
        /// a nullable int for the call.
        /// </summary>
        public Task<EnrollmentResponse> StartEnrollmentAsync(IDeviceServiceClient deviceServiceClient, string deviceId, StartEnrollmentRequestDTO request, CancellationToken token = default)
            => JsonRpcClient.StartEnrollmentAsync(request.AccessPropertyId, request.SessionId, (int?)request.FingerId, AccessToken, token);

        /// <summary>
        /// Only the expiry time is sent, with no token.
        /// </summary>
        public Task<ExecApiCallCommandResultDto> EnableFingerImageTransmissionAsync(IDeviceServiceClient deviceServiceClient, string deviceId, DateTime validUntil, CancellationToken token = default)
            => JsonRpcClient.EnableFingerImageTransmissionAsync(validUntil, token);

        public Task<ExecApiCallCommandResultDto> SetSensorRotationAndFlipAsync(IDeviceServiceClient deviceServiceClient, string deviceId, ImageFlipRotation rotationAndFlip, CancellationToken token = default)
            => JsonRpcClient.SetSensorRotationAndFlipAsync(rotationAndFlip, token);

        /// <summary>
        /// The status query carries the synchronizer's token.
        /// </summary>
        public Task<GetStatusResponse> GetStatusAsync(int firmwareAppApiVersion, string deviceId, CancellationToken token = default)
            => JsonRpcClient.GetStatusAsync(AccessToken, token);

        /// <summary>
        /// State and brightness are packed into one argument object for the call, and no token is
        /// sent.
        /// </summary>
        public Task<bool> SetSignalizationSettingAsync(IDeviceServiceClient deviceServiceClient, string deviceId, SignalingState state, uint brightnessPercent, CancellationToken token = default)
            => JsonRpcClient.SetSignalizationSettingAsync(new SetSignalizationSettingArgs(state, brightnessPercent), token);

        /// <summary>
        /// A caller's token takes precedence: for example, passing "abc" sends "abc", while passing
        /// null sends the synchronizer's token, which may itself be null.
        /// </summary>
        public Task<bool> SetRuleLogicAsync(int firmwareAppApiVersion, string deviceId, RuleSetDto ruleSet, string newRuleVersionId, string expectedRuleVersionId = null, string authToken = null, CancellationToken token = default)
            => JsonRpcClient.SetRuleLogicAsync(ruleSet, newRuleVersionId, expectedRuleVersionId, authToken ?? AccessToken, token);

        /// <summary>
        /// The token follows the same fallback as rule logic: the caller's token first, then the
        /// synchronizer's.
        /// </summary>
        public Task<bool> SetTimezoneAsync(int firmwareAppApiVersion, string deviceId, string timezone, string authToken = null, CancellationToken token = default)
            => JsonRpcClient.SetTimezoneAsync(timezone, authToken ?? AccessToken, token);
    }
}
