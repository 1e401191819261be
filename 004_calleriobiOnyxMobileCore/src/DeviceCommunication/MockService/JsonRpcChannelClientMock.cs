/*
 * Stands in for the device JSON-RPC channel client so that app flows can run without a real
 * device. A small set of calls waits the shared one-second delay and then answers with fixed
 * values: onboarding, onboarding mode, Wi-Fi scan, Wi-Fi settings, Wi-Fi connection info, relay
 * count and provisioning device. Arguments and auth tokens are ignored, so every caller gets the
 * same answer. The cancellation token is passed to the delay, so cancelling an in-flight call ends
 * it with a cancellation exception instead of the canned result. No state is shared between calls
 * apart from the disposal flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.AuthorizeUpdate;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.FileServerRequest;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAccessPropertyEnrollmentState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetActiveRuleLogic;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetDeviceInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetFwUpdateMetadata;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetMissingChunks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetOwningChallenge;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProductionConfig;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProductionState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProvisioningDevice;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetPublicKey;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSerialNumber;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetStoredAccessProperties;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetUpdateState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetWifiConnectionInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.QuitAccessPropertyEnrollment;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetDeviceInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetProductionConfig;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSerialNumber;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSignalizationSetting;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSystemKey;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettings;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettingsForce;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartLocalUpdate;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.UpdateTokenList;
using callerio.biOnyx.Shared.Easemate;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using callerio.biOnyx.Shared.Models.CommandsData.ExecApiCall;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.IoT;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using callerio.biOnyx.Shared.Models.IoT.Messages.Device.Management;
using callerio.biOnyx.Shared.Models.IoT.Messages.Device.State;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Remove.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses;
using callerio.biOnyx.Shared.Models.JsonRpc.CertificateSigning;
using callerio.biOnyx.Shared.Models.RuleSets.Serialization;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.MockService
{
    /// <summary>
    /// Implements IJsonRpcChannelClient so it can be used wherever that interface is expected; only
    /// the members that await MockDelay produce results.
    /// </summary>
    public class JsonRpcChannelClientMock : IJsonRpcChannelClient
    {
        /// <summary>
        /// Delay in milliseconds used by every canned-answer member to imitate a round trip, so
        /// each such call takes about one second, e.g. Task.Delay(1000, token).
        /// </summary>
        private const int MockDelay = 1000;

        #region Implementation of IDisposable

        #region To detect redundant calls

        /// <summary>
        /// Set on the first Dispose call; it is the only state the instance keeps, and it lets
        /// repeated Dispose calls pass through without doing anything again.
        /// </summary>
        private bool disposedValue;

        #endregion

        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            // The instance holds no connections or handles, so disposing only flips the flag; a
            // second call finds it already true and skips the block.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);

            // Tells the runtime that finalization is no longer needed for this object once Dispose
            // has run.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Implementation of IJsonRpcChannelClient

        public ICommunication LogicConnection => throw new NotImplementedException();

        public Task<bool> AuthorizeUpdateAsync(AuthorizeUpdateArgs args, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<BaseDmiCallResponse> ExecuteActionAsync(int actionId, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<ExecApiCallCommandResultDto> ExecuteFunctionWebhookAsync(FunctionWebhookDefinitionDTO functionWebhookDefinitionDto, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<FactoryResetResponse> FactoryResetAsync(string deviceId, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> RestartDeviceAsync(string deviceId, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This overload binds when the caller passes a CancellationToken by position or passes no
        /// auth token; a call that passes an auth token string binds to the overload that takes
        /// authToken.
        /// </summary>
        public async Task<bool> FinishOnboardingAsync(CancellationToken token = default)
        {
            // Task.Delay observes the token, so a token cancelled during the one-second wait
            // raises a cancellation exception here and the true below is never returned.
            await Task.Delay(MockDelay, token).ConfigureAwait(true);
            // Reports success unconditionally once the delay has finished.
            return true;
        }

        public async Task<GetAvailableWifisResult> GetAvailableWifisAsync(CancellationToken token = default)
        {
            // The delay comes before the data is built, so a cancelled call never touches
            // MockData.
            await Task.Delay(MockDelay, token).ConfigureAwait(true);

            // Builds one Network per entry in MockData.WifiInfoList, keeping the order of that
            // list; an empty list yields an empty Networks array, not null.
            var result = new GetAvailableWifisResult
            {
                Networks = MockData.WifiInfoList.Select(info => new Network
                {
                    Rssi = ConnectionStrengthHelper.GetRssiValueFromConnectionStrength(info.ConnectionStrength)
                        .ToString(CultureInfo.InvariantCulture),
                    Security = info.Security.ToString(),
                    Ssid = info.Ssid
                })
                .ToArray()
            };

            return result;
        }

        public Task<GetConnectionInfoDTO> GetConnectionInfoAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<GetDeviceInfoResult> GetDeviceInfoAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<string> GetHwVersionAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reached by calls that give only a token; calls that pass an auth token bind to the
        /// overload taking authToken instead.
        /// </summary>
        public async Task<int> GetNumRelaisAsync(CancellationToken token = default)
        {
            await Task.Delay(MockDelay, token).ConfigureAwait(true);
            // Fixed relay count returned to every caller after the delay.
            return 5;
        }

        public Task<GetOwningChallengeResult> GetOwningChallengeAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<GetProductionConfigResult> GetProductionConfigAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<GetProductionStateResult> GetProductionStateAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Both commandArgs and authToken are ignored; after the delay, every caller receives the
        /// same 16-character string.
        /// </summary>
        public async Task<string> GetProvisioningDeviceAsync(GetProvisioningDeviceArgs commandArgs, string authToken = null, CancellationToken token = default)
        {
            await Task.Delay(MockDelay, token).ConfigureAwait(true);

            return "0123456789101112";
        }

        public Task<GetPublicKeyResult> GetPublicKeyAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<string> GetSerialNumberAsync(GetSerialNumberArgs args, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> StartProductionAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<string> GetSwVersionAsync(string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports a connection of Excellent strength to the fixed SSID "ssid"; the Rssi string is
        /// derived from ConnectionStrength.Excellent through the same helper and invariant
        /// formatting as the Wi-Fi scan.
        /// </summary>
        public async Task<GetWifiConnectionInfoResult> GetWifiConnectionInfoAsync(CancellationToken token = default)
        {
            await Task.Delay(MockDelay, token).ConfigureAwait(true);

            // A new result object is created on each call, so callers may change it without
            // affecting later calls.
            return new GetWifiConnectionInfoResult
            {
                Rssi = ConnectionStrengthHelper.GetRssiValueFromConnectionStrength(ConnectionStrength.Excellent).ToString(CultureInfo.InvariantCulture),
                Ssid = "ssid",
                Wifistate = 50
            };
        }

        public Task<bool> NotifyCsrForbiddenAsync(NotifyCsrForbiddenParams args, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SendCloudToDeviceMessageAsync(BaseNotificationDto command, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SetCertificateAsync(SetCertificateParams args, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SetDeviceInfoAsync(SetDeviceInfoArgs args, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores args and returns true once the delay has finished; a call that passes an auth
        /// token binds to the overload taking authToken instead of this one.
        /// </summary>
        public async Task<bool> SetOnboardingModeAsync(SetOnboardingModeArgs args, CancellationToken token = default)
        {
            await Task.Delay(MockDelay, token).ConfigureAwait(true);
            return true;
        }

        public Task<bool> SetProductionConfigAsync(SetProductionConfigArgs args, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SetSerialNumberAsync(SetSerialNumberArgs args, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SetTimezoneAsync(string timezone, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SetSystemKeyAsync(SetSystemKeyArgs args, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores commandArgs, so any network name or password is accepted and reported as applied
        /// after the delay.
        /// </summary>
        public async Task<bool> SetWifiSettingsAsync(SetWifiSettingsArgs commandArgs, CancellationToken token = default)
        {
            await Task.Delay(MockDelay, token).ConfigureAwait(true);
            return true;
        }

        /// <summary>
        /// Behaves the same as SetWifiSettingsAsync: commandArgs is ignored and the call returns
        /// true after one second unless it is cancelled during the delay.
        /// </summary>
        public async Task<bool> SetWifiSettingsForceAsync(SetWifiSettingsForceArgs commandArgs, CancellationToken token = default)
        {
            await Task.Delay(MockDelay, token).ConfigureAwait(true);
            return true;
        }

        public Task<EnrollmentResponse> StartEnrollmentAsync(Guid accessPropertyId, int? sessionId, int? fingerId, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<RemoveTemporaryAccessResponse> RemoveTemporaryAccessAsync(uint accessId, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<UnlockTemporaryAccessResponse> UnlockTemporaryAccessAsync(UnlockProfile profile, TimeSpan unlockForTimeSpan, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<GetStatusResponse> GetStatusAsync(string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<ExecApiCallCommandResultDto> EnableFingerImageTransmissionAsync(DateTime validUntil, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<ExecApiCallCommandResultDto> SetSensorRotationAndFlipAsync(ImageFlipRotation rotationAndFlip, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<GetUpdateStateResult> GetUpdateStateAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SetSignalizationSettingAsync(SetSignalizationSettingArgs commandArgs, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SetRuleLogicAsync(RuleSetDto ruleSet, string newRuleVersionId, string expectedRuleVersionId = null, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<(GetActiveRuleLogicResult result, bool successfullyParsed)> GetActiveRuleLogicIdAsync(bool includeRuleLogic = false, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> FinishOnboardingAsync(string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<int> GetNumRelaisAsync(string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SetOnboardingModeAsync(SetOnboardingModeArgs args, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<BaseDmiCallResponse> ExecuteActionAsync(int actionId, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<FactoryResetResponse> FactoryResetAsync(string deviceId, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<EnrollmentResponse> StartEnrollmentAsync(Guid accessPropertyId, int? sessionId, int? fingerId, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SetDateTimeAsync(DateTime dateTime, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> UpdateTokenListsAsync(string[] allowList, ReEvalutionListEntry[] reevaluationList, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<IssueTokenResult> IssueTokenAsync(TokenType tokenType, IssueScope[] scopes, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<IssueTokenResult> IssueTokenAsync(TokenType tokenType, IssueScope[] scopes, Guid accessId, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<FileServerRequestResult> FileRequestAsync(string method, string uri, byte[] content, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<GetFwUpdateMetadataResult> GetFwUpdateMetadataAsync(string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<(FileServerRequestResult fileCallResult, bool updatedSuccessful)> FileRequestAndUpdateTokenListAsync(string method, string uri, byte[] content, string[] allowList, ReEvalutionListEntry[] reevaluationList, string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<(FileServerRequestResult fileCallResult, bool updatedSuccessful)> FileRequestAndUpdateTokenListAsync(FileServerRequestCommandDto fileServerRequest, UpdateTokenListCommandDto updateTokenList, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> FinishLocalModeOnboardingAsync(string authToken = null, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task ConfirmAccessPropertyEnrollmentAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task DeleteAccessPropertiesAsync(IEnumerable<Guid> accessPropertyIds, string authToken, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<GetAccessPropertyEnrollmentStateResponseDto> GetAccessPropertyEnrollmentStateAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<callerio.biOnyx.Device.DeviceCommunication.CommandsData.BaseCommandData.ResultDto<GetAccessPropertyEnrollmentStateResponseDto>> TryGetAccessPropertyEnrollmentStateAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<QuitAccessPropertyEnrollmentResponseDto> QuitAccessPropertyEnrollmentAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<GetStoredAccessPropertiesResponseDto> GetStoredAccessPropertiesAsync(string authToken, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<GetLocalModeUpdateStateResult> GetLocalUpdateStateAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<StartLocalUpdateResult> StartLocalUpdateAsync(string fileHeader, Version upVers, int maxChunkSize, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<GetMissingChunksResult> GetMissingChunksAsync(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<Dictionary<string, string>> GetReplaceListAsync(string authToken, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> EnableBleUpdateServiceAsync(string authToken, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<bool> DisableBleUpdateServiceAsync(string authToken, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<object> GenericCommandAsync(string commandName, object commandParams, string authToken, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
