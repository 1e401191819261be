/*
 * Declares most of the device's JSON-RPC commands: onboarding, production setup, Wi-Fi, clock and
 * time zone, token lists and issued tokens, file requests, access property enrollment, and the
 * local and BLE firmware update path. JsonRpcChannelClient implements each one by building one
 * command object per call and awaiting its reply through LogicConnection. In that implementation
 * the Task<bool> set commands only ever return true; a failed command shows up in the awaited task
 * instead. The file request and the token list update can also go out together as one batch.
 * GenericCommandAsync covers commands that have no typed method here.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.AuthorizeUpdate;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.FileServerRequest;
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
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.Clients
{
    /// <summary>
    /// The device's JSON-RPC commands. Each call sends one request on <see cref="LogicConnection"/>
    /// and waits for the reply with the same id; a reply with an error throws
    /// <see cref="JsonRPCException"/>, a reply that does not come in time cancels the call. An
    /// authToken, where given, goes with the request as "auth". Where a command has an overload with
    /// the token alone, the overload with authToken takes it without default, so a call with no
    /// arguments binds to the token-only one.
    /// </summary>
    public partial interface IJsonRpcChannelClient : IDisposable
    {
        /// <summary>
        /// The connection requests and replies travel on.
        /// </summary>
        ICommunication LogicConnection { get; }

        /// <summary>
        /// args may be null; the implementation then sends a null update version instead of failing
        /// on this side.
        /// </summary>
        Task<bool> AuthorizeUpdateAsync(AuthorizeUpdateArgs args, CancellationToken token = default);

        /// <summary>
        /// authToken has a default here, so there is no separate token-only overload for
        /// restarting.
        /// </summary>
        Task<bool> RestartDeviceAsync(string deviceId, string authToken = null, CancellationToken token = default);

        Task<bool> FinishOnboardingAsync(CancellationToken token = default);

        Task<bool> FinishOnboardingAsync(string authToken, CancellationToken token = default);

        Task<bool> FinishLocalModeOnboardingAsync(string authToken = null, CancellationToken token = default);

        Task<GetAvailableWifisResult> GetAvailableWifisAsync(CancellationToken token = default);

        Task<GetConnectionInfoDTO> GetConnectionInfoAsync(CancellationToken token = default);

        Task<GetDeviceInfoResult> GetDeviceInfoAsync(CancellationToken token = default);

        /// <summary>
        /// Returns only the version string out of the reply, or null when the reply carried no
        /// result.
        /// </summary>
        Task<string> GetHwVersionAsync(CancellationToken token = default);

        /// <summary>
        /// Returns 0 when the reply has no result, so a device reporting zero relays and a missing
        /// answer look the same.
        /// </summary>
        Task<int> GetNumRelaisAsync(CancellationToken token = default);

        Task<int> GetNumRelaisAsync(string authToken, CancellationToken token = default);

        Task<GetOwningChallengeResult> GetOwningChallengeAsync(CancellationToken token = default);

        Task<GetProductionConfigResult> GetProductionConfigAsync(CancellationToken token = default);

        Task<GetProductionStateResult> GetProductionStateAsync(CancellationToken token = default);

        /// <summary>
        /// A null commandArgs is sent as provisioning type 0; the return value is the provisioning
        /// id string, or null.
        /// </summary>
        Task<string> GetProvisioningDeviceAsync(GetProvisioningDeviceArgs commandArgs, string authToken = null, CancellationToken token = default);

        Task<GetPublicKeyResult> GetPublicKeyAsync(CancellationToken token = default);

        /// <summary>
        /// A null args asks for serial number type 0; the return value is the serial number string,
        /// or null.
        /// </summary>
        Task<string> GetSerialNumberAsync(GetSerialNumberArgs args, CancellationToken token = default);

        Task<bool> StartProductionAsync(CancellationToken token = default);

        Task<string> GetSwVersionAsync(string authToken = null, CancellationToken token = default);

        Task<GetWifiConnectionInfoResult> GetWifiConnectionInfoAsync(CancellationToken token = default);

        /// <summary>
        /// Sends a notification (no id, no reply).
        /// </summary>
        Task<bool> SendCloudToDeviceMessageAsync(BaseNotificationDto command, CancellationToken token = default);

        Task<bool> SetDeviceInfoAsync(SetDeviceInfoArgs args, CancellationToken token = default);

        Task<bool> SetOnboardingModeAsync(SetOnboardingModeArgs args, CancellationToken token = default);

        Task<bool> SetOnboardingModeAsync(SetOnboardingModeArgs args, string authToken, CancellationToken token = default);

        Task<bool> SetProductionConfigAsync(SetProductionConfigArgs args, CancellationToken token = default);

        Task<bool> SetSerialNumberAsync(SetSerialNumberArgs args, CancellationToken token = default);

        /// <summary>
        /// timezone is passed through as the string the device receives; nothing on this side
        /// checks its form.
        /// </summary>
        Task<bool> SetTimezoneAsync(string timezone, string authToken = null, CancellationToken token = default);

        Task<bool> SetSystemKeyAsync(SetSystemKeyArgs args, CancellationToken token = default);

        /// <summary>
        /// The plain variant also sends the encryption standard, the force variant sends only SSID
        /// and password; the implementation waits the long timeout for both.
        /// </summary>
        Task<bool> SetWifiSettingsAsync(SetWifiSettingsArgs commandArgs, CancellationToken token = default);

        Task<bool> SetWifiSettingsForceAsync(SetWifiSettingsForceArgs commandArgs, CancellationToken token = default);

        Task<GetUpdateStateResult> GetUpdateStateAsync(CancellationToken token = default);

        Task<bool> SetSignalizationSettingAsync(SetSignalizationSettingArgs commandArgs, CancellationToken token = default);

        /// <summary>
        /// dateTime is split into seconds through year plus day of week; its Kind plays no part, so
        /// the caller passes the wall-clock time the device should show.
        /// </summary>
        Task<bool> SetDateTimeAsync(DateTime dateTime, string authToken = null, CancellationToken token = default);

        /// <summary>
        /// Both lists go out together in one command exactly as passed; null arrays are not
        /// replaced with empty ones.
        /// </summary>
        Task<bool> UpdateTokenListsAsync(string[] allowList, ReEvalutionListEntry[] reevaluationList, string authToken = null, CancellationToken token = default);

        Task<IssueTokenResult> IssueTokenAsync(TokenType tokenType, IssueScope[] scopes, string authToken = null, CancellationToken token = default);

        /// <summary>
        /// Same command as the overload above, plus accessId sent as the token's access id; the
        /// first overload leaves that field unset.
        /// </summary>
        Task<IssueTokenResult> IssueTokenAsync(TokenType tokenType, IssueScope[] scopes, Guid accessId, string authToken = null, CancellationToken token = default);

        /// <summary>
        /// method and uri are strings taken as they are, content travels as a byte array in the
        /// params; the implementation waits the long timeout.
        /// </summary>
        Task<FileServerRequestResult> FileRequestAsync(string method, string uri, byte[] content, string authToken = null, CancellationToken token = default);

        Task<GetFwUpdateMetadataResult> GetFwUpdateMetadataAsync(string authToken = null, CancellationToken token = default);

        /// <summary>
        /// Sends the file request and the token list update as one batch; the token lists count as
        /// updated only if that part of the batch succeeded.
        /// </summary>
        Task<(FileServerRequestResult fileCallResult, bool updatedSuccessful)> FileRequestAndUpdateTokenListAsync(string method, string uri, byte[] content, string[] allowList, ReEvalutionListEntry[] reevaluationList, string authToken = null, CancellationToken token = default);

        /// <summary>
        /// Takes ready-built commands whose Id values are what the batch reply elements are matched
        /// against, so the two ids must differ: an element whose id matches the file request is
        /// never checked against the token list update.
        /// </summary>
        Task<(FileServerRequestResult fileCallResult, bool updatedSuccessful)> FileRequestAndUpdateTokenListAsync(FileServerRequestCommandDto fileServerRequest, UpdateTokenListCommandDto updateTokenList, CancellationToken token = default);

        /// <summary>
        /// Returns a plain Task: completion means the reply came back, and there is no result to
        /// read.
        /// </summary>
        Task ConfirmAccessPropertyEnrollmentAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default);

        /// <summary>
        /// A null id sequence is sent as an empty list.
        /// </summary>
        Task DeleteAccessPropertiesAsync(IEnumerable<Guid> accessPropertyIds, string authToken, CancellationToken token = default);

        Task<QuitAccessPropertyEnrollmentResponseDto> QuitAccessPropertyEnrollmentAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default);

        Task<GetStoredAccessPropertiesResponseDto> GetStoredAccessPropertiesAsync(string authToken, CancellationToken token = default);

        Task<GetLocalModeUpdateStateResult> GetLocalUpdateStateAsync(CancellationToken token = default);

        /// <summary>
        /// upVers is sent in its string form, or as null; fileHeader and maxChunkSize are passed as
        /// given.
        /// </summary>
        Task<StartLocalUpdateResult> StartLocalUpdateAsync(string fileHeader, Version upVers, int maxChunkSize, CancellationToken token = default);

        Task<GetMissingChunksResult> GetMissingChunksAsync(CancellationToken token = default);

        /// <summary>
        /// Returns the reply's replace list as it stands, or null when the reply has no result.
        /// </summary>
        Task<Dictionary<string, string>> GetReplaceListAsync(string authToken, CancellationToken token = default);

        /// <summary>
        /// authToken has no default on the enable and disable BLE commands.
        /// </summary>
        Task<bool> EnableBleUpdateServiceAsync(string authToken, CancellationToken token = default);

        Task<bool> DisableBleUpdateServiceAsync(string authToken, CancellationToken token = default);

        /// <summary>
        /// Sends any command by name with the given params and returns the reply's result as it
        /// was parsed.
        /// </summary>
        Task<object> GenericCommandAsync(string commandName, object commandParams, string authToken, CancellationToken token = default);
    }
}
