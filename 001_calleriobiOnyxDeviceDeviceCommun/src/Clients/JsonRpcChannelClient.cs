/*
 * Implements most of the device commands on top of JsonRpcChannelClientBase. Every public method
 * builds one command DTO, copies its arguments into the DTO's Params and AuthToken, and awaits
 * RunCommandAsync with either DefaultTimeout or LongTimeout. Read commands return the typed result
 * or a single field of it, while set commands go through RunSetCommandAsync and only ever return
 * true. Notifications use RunNotificationAsync. The file request and the token list update go out
 * together through RunMultiCommandAsync, whose raw batch reply is split by id here. The other
 * partial file adds the commands with shared message types, following the same pattern with the
 * same two timeouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.AuthorizeUpdate;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.BaseCommandData;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.ConfirmAccessPropertyEnrollment;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.DeleteAccessProperties;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.DisableBleUpdateService;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.EnableBleUpdateService;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.FileServerRequest;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.FinishOnboarding;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GenericCommand;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetDeviceInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetFwUpdateMetadata;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetHwVersion;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetMissingChunks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetNumRelais;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetOwningChallenge;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProductionConfig;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProductionState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProvisioningDevice;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetPublicKey;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetReplaceTokenList;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSerialNumber;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetStoredAccessProperties;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSwVersion;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetUpdateState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetWifiConnectionInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.QuitAccessPropertyEnrollment;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.RestartDevice;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetDateTime;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetDeviceInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetProductionConfig;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSerialNumber;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSignalizationSetting;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSystemKey;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetTimeZone;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettings;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettingsForce;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartLocalUpdate;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartProduction;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.UpdateTokenList;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Device.DeviceCommunication.Clients
{
    /// <summary>
    /// <see cref="IJsonRpcChannelClient"/> on a <see cref="ICommunication"/> (usually the logic
    /// connection of the JSON-RPC channel): builds each command's request, sends it through
    /// <see cref="JsonRpcChannelClientBase"/> and hands back the reply's result.
    /// </summary>
    public partial class JsonRpcChannelClient : JsonRpcChannelClientBase, IJsonRpcChannelClient
    {
        /// <summary>
        /// Milliseconds a command waits for its reply.
        /// </summary>
        public const int DefaultTimeout = 10000;

        /// <summary>
        /// Milliseconds for commands the device needs longer for (Wi-Fi scans and joins,
        /// enrollment, file requests, resets).
        /// </summary>
        public const int LongTimeout = 30000;

        /// <summary>
        /// All three arguments go straight to JsonRpcChannelClientBase; this class keeps no state
        /// of its own beyond the two timeout constants.
        /// </summary>
        public JsonRpcChannelClient(ILoggerFactory loggerFactory, ICommunication communication, bool useSemaphore)
            : base(loggerFactory, communication, useSemaphore)
        {
        }

        /// <summary>
        /// Shared by every set command: the reply's result is discarded and true is returned once
        /// RunCommandAsync completes, so callers never receive false; a failure instead ends the
        /// awaited task with an exception or cancellation.
        /// </summary>
        private async Task<bool> RunSetCommandAsync(BaseCommandDto command, int timeout, CancellationToken token)
        {
            await RunCommandAsync(command, timeout, token).ConfigureAwait(false);
            return true;
        }

        public Task<bool> AuthorizeUpdateAsync(AuthorizeUpdateArgs args, CancellationToken token = default)
        {
            // args may be null; UpVers is then sent as null instead of throwing here.
            var command = new AuthorizeUpdateCommandDto
            {
                Params = new CommandsData.AuthorizeUpdate.Params { UpVers = args?.UpVers },
            };
            return RunSetCommandAsync(command, DefaultTimeout, token);
        }

        public Task<bool> RestartDeviceAsync(string deviceId, string authToken = null, CancellationToken token = default)
        {
            // deviceId goes into the params and the optional token onto the command.
            var command = new RestartDeviceCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.RestartDevice.Params { DeviceId = deviceId },
            };
            return RunSetCommandAsync(command, DefaultTimeout, token);
        }

        public Task<bool> FinishOnboardingAsync(CancellationToken token = default)
        {
            // Forwards with a null authToken so both overloads send the same command.
            return FinishOnboardingAsync(null, token);
        }

        public Task<bool> FinishOnboardingAsync(string authToken = null, CancellationToken token = default)
        {
            // With no token the command is sent with AuthToken null.
            return RunSetCommandAsync(new FinishOnboardingCommandDto { AuthToken = authToken }, DefaultTimeout, token);
        }

        public Task<bool> FinishLocalModeOnboardingAsync(string authToken = null, CancellationToken token = default)
        {
            // Sends its own command type, separate from FinishOnboardingAsync, but with the same
            // timeout; there is no token-only overload.
            return RunSetCommandAsync(new FinishLocalModeOnboardingCommandDto { AuthToken = authToken }, DefaultTimeout, token);
        }

        public Task<GetAvailableWifisResult> GetAvailableWifisAsync(CancellationToken token = default)
        {
            // The Wi-Fi scan waits LongTimeout instead of the default.
            return RunCommandAsync<GetAvailableWifisResult>(new GetAvailableWifisCommandDto(), LongTimeout, token);
        }

        public Task<GetConnectionInfoDTO> GetConnectionInfoAsync(CancellationToken token = default)
        {
            return RunCommandAsync<GetConnectionInfoDTO>(new GetConnectionInfoCommandDto(), DefaultTimeout, token);
        }

        public Task<GetDeviceInfoResult> GetDeviceInfoAsync(CancellationToken token = default)
        {
            return RunCommandAsync<GetDeviceInfoResult>(new GetDeviceInfoCommandDto(), DefaultTimeout, token);
        }

        public async Task<string> GetHwVersionAsync(CancellationToken token = default)
        {
            // Only HwVersion is handed back; a reply without a result gives null.
            var result = await RunCommandAsync<GetHwVersionResult>(new GetHwVersionCommandDto(), DefaultTimeout, token).ConfigureAwait(false);
            return result?.HwVersion;
        }

        public Task<int> GetNumRelaisAsync(CancellationToken token = default)
        {
            return GetNumRelaisAsync(null, token);
        }

        public async Task<int> GetNumRelaisAsync(string authToken = null, CancellationToken token = default)
        {
            // Example: a reply without a result returns 0, the same value as a device reporting
            // zero relays.
            var result = await RunCommandAsync<GetNumRelaisResult>(new GetNumRelaisCommandDto { AuthToken = authToken }, DefaultTimeout, token).ConfigureAwait(false);
            return result?.NrOfRelais ?? 0;
        }

        public Task<GetOwningChallengeResult> GetOwningChallengeAsync(CancellationToken token = default)
        {
            return RunCommandAsync<GetOwningChallengeResult>(new GetOwningChallengeCommandDto(), DefaultTimeout, token);
        }

        public Task<GetProductionConfigResult> GetProductionConfigAsync(CancellationToken token = default)
        {
            return RunCommandAsync<GetProductionConfigResult>(new GetProductionConfigCommandDto(), DefaultTimeout, token);
        }

        public Task<GetProductionStateResult> GetProductionStateAsync(CancellationToken token = default)
        {
            return RunCommandAsync<GetProductionStateResult>(new GetProductionStateCommandDto(), DefaultTimeout, token);
        }

        public async Task<string> GetProvisioningDeviceAsync(GetProvisioningDeviceArgs commandArgs, string authToken = null, CancellationToken token = default)
        {
            // ProvType falls back to 0 when commandArgs is null.
            var command = new GetProvisioningDeviceCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.GetProvisioningDevice.Params { ProvType = commandArgs?.ProvType ?? 0 },
            };
            // Returns ProvisioningId alone, or null when the reply has no result.
            var result = await RunCommandAsync<GetProvisioningDeviceResult>(command, DefaultTimeout, token).ConfigureAwait(false);
            return result?.ProvisioningId;
        }

        /// <summary>
        /// Asks for the device's RSA public key in PKCS#1 form.
        /// </summary>
        public Task<GetPublicKeyResult> GetPublicKeyAsync(CancellationToken token = default)
        {
            // RsaPkcs is fixed at 1 for every call.
            var command = new GetPublicKeyCommandDto { Params = new GetPublicKeyParams { RsaPkcs = 1 } };
            return RunCommandAsync<GetPublicKeyResult>(command, DefaultTimeout, token);
        }

        public async Task<string> GetSerialNumberAsync(GetSerialNumberArgs args, CancellationToken token = default)
        {
            // ProdSnTyp falls back to 0 when args is null.
            var command = new GetSerialNumberCommandDto
            {
                Params = new CommandsData.GetSerialNumber.Params { ProdSnTyp = args?.ProdSnTyp ?? 0 },
            };
            // Returns ProdSn alone, or null when the reply has no result.
            var result = await RunCommandAsync<GetSerialNumberResult>(command, DefaultTimeout, token).ConfigureAwait(false);
            return result?.ProdSn;
        }

        public Task<bool> StartProductionAsync(CancellationToken token = default)
        {
            // StartProduction carries no params and no token.
            return RunSetCommandAsync(new StartProductionCommandDto(), DefaultTimeout, token);
        }

        public async Task<string> GetSwVersionAsync(string authToken = null, CancellationToken token = default)
        {
            // Returns SwVersion alone, or null when the reply has no result.
            var result = await RunCommandAsync<GetSwVersionResult>(new GetSwVersionCommandDto { AuthToken = authToken }, DefaultTimeout, token).ConfigureAwait(false);
            return result?.SwVersion;
        }

        public Task<GetWifiConnectionInfoResult> GetWifiConnectionInfoAsync(CancellationToken token = default)
        {
            return RunCommandAsync<GetWifiConnectionInfoResult>(new GetWifiConnectionInfoCommandDto(), DefaultTimeout, token);
        }

        public Task<bool> SendCloudToDeviceMessageAsync(BaseNotificationDto command, CancellationToken token = default)
        {
            // The bool is whatever RunNotificationAsync returns; unlike the set commands it is not
            // forced to true.
            return RunNotificationAsync(command, DefaultTimeout, token);
        }

        public Task<bool> SetDeviceInfoAsync(SetDeviceInfoArgs args, CancellationToken token = default)
        {
            // args must be non-null: its members are read directly, so null throws
            // NullReferenceException before anything is sent. The five device-type fields are
            // copied one to one.
            var command = new SetDeviceInfoCommandDto
            {
                Params = new CommandsData.SetDeviceInfo.Params
                {
                    ProdDevTyp = args.ProdDevTyp,
                    ProdDevSubTyp = args.ProdDevSubTyp,
                    ProdDevLine = args.ProdDevLine,
                    ProdDevVar = args.ProdDevVar,
                    ProdDevSubVar = args.ProdDevSubVar,
                },
            };
            return RunSetCommandAsync(command, DefaultTimeout, token);
        }

        public Task<bool> SetOnboardingModeAsync(SetOnboardingModeArgs args, CancellationToken token = default)
        {
            // Forwards with a null authToken so both overloads send the same command.
            return SetOnboardingModeAsync(args, null, token);
        }

        public Task<bool> SetOnboardingModeAsync(SetOnboardingModeArgs args, string authToken = null, CancellationToken token = default)
        {
            // args must be non-null; only OnMode is taken from it.
            var command = new SetOnboardingModeCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.SetOnboardingMode.Params { OnMode = args.OnMode },
            };
            return RunSetCommandAsync(command, DefaultTimeout, token);
        }

        public Task<bool> SetProductionConfigAsync(SetProductionConfigArgs args, CancellationToken token = default)
        {
            // args must be non-null; ProdDevConf is copied as given.
            var command = new SetProductionConfigCommandDto
            {
                Params = new CommandsData.SetProductionConfig.Params { ProdDevConf = args.ProdDevConf },
            };
            return RunSetCommandAsync(command, DefaultTimeout, token);
        }

        public Task<bool> SetSerialNumberAsync(SetSerialNumberArgs args, CancellationToken token = default)
        {
            // args must be non-null; the serial number and its type go out together in one
            // command.
            var command = new SetSerialNumberCommandDto
            {
                Params = new CommandsData.SetSerialNumber.Params { ProdSn = args.ProdSn, ProdSnTyp = args.ProdSnTyp },
            };
            return RunSetCommandAsync(command, DefaultTimeout, token);
        }

        public Task<bool> SetTimezoneAsync(string timezone, string authToken = null, CancellationToken token = default)
        {
            // timezone becomes Tz without any check on its form.
            var command = new SetTimeZoneCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.SetTimeZone.Params { Tz = timezone },
            };
            return RunSetCommandAsync(command, DefaultTimeout, token);
        }

        public Task<bool> SetSystemKeyAsync(SetSystemKeyArgs args, CancellationToken token = default)
        {
            // args must be non-null; the encryption key and the system key go out together in one
            // command.
            var command = new SetSystemKeyCommandDto
            {
                Params = new CommandsData.SetSystemKey.Params { EncKey = args.EncKey, SysKey = args.SysKey },
            };
            return RunSetCommandAsync(command, DefaultTimeout, token);
        }

        public Task<bool> SetWifiSettingsAsync(SetWifiSettingsArgs commandArgs, CancellationToken token = default)
        {
            // commandArgs must be non-null; the three Wi-Fi fields are copied as given.
            var command = new SetWifiSettingsCommandDto
            {
                Params = new CommandsData.SetWifiSettings.Params
                {
                    Ssid = commandArgs.Ssid,
                    Password = commandArgs.Password,
                    EncStandard = commandArgs.EncStandard,
                },
            };
            // Waits LongTimeout, like the force variant.
            return RunSetCommandAsync(command, LongTimeout, token);
        }

        public Task<bool> SetWifiSettingsForceAsync(SetWifiSettingsForceArgs commandArgs, CancellationToken token = default)
        {
            // Sends only SSID and password; this command has no encryption standard field.
            var command = new SetWifiSettingsForceCommandDto
            {
                Params = new CommandsData.SetWifiSettingsForce.Params { Ssid = commandArgs.Ssid, Password = commandArgs.Password },
            };
            return RunSetCommandAsync(command, LongTimeout, token);
        }

        public Task<GetUpdateStateResult> GetUpdateStateAsync(CancellationToken token = default)
        {
            return RunCommandAsync<GetUpdateStateResult>(new GetUpdateStateCommandDto(), DefaultTimeout, token);
        }

        public Task<bool> SetSignalizationSettingAsync(SetSignalizationSettingArgs commandArgs, CancellationToken token = default)
        {
            // BrightnessInPercent maps to Brightness; the value is not range-checked here.
            var command = new SetSignalizationSettingCommandDto
            {
                Params = new CommandsData.SetSignalizationSetting.Params
                {
                    State = commandArgs.State,
                    Brightness = commandArgs.BrightnessInPercent,
                },
            };
            return RunSetCommandAsync(command, DefaultTimeout, token);
        }

        /// <summary>
        /// Sets the device clock to the given time, field by field as it stands (no conversion).
        /// </summary>
        public Task<bool> SetDateTimeAsync(DateTime dateTime, string authToken = null, CancellationToken token = default)
        {
            // Each component is read straight off the DateTime. DayOfWeek cast to int runs from
            // Sunday = 0 to Saturday = 6, so a Monday is sent as Twda 1.
            var command = new SetDateTimeCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.SetDateTime.Params
                {
                    Tsec = dateTime.Second,
                    Tmin = dateTime.Minute,
                    Thou = dateTime.Hour,
                    Tday = dateTime.Day,
                    Tmon = dateTime.Month,
                    Tyear = dateTime.Year,
                    Twda = (int)dateTime.DayOfWeek,
                },
            };
            return RunSetCommandAsync(command, DefaultTimeout, token);
        }

        /// <summary>
        /// Used by UpdateTokenListsAsync and by the batch overload, so single and batched updates
        /// carry the same params.
        /// </summary>
        private static UpdateTokenListCommandDto CreateUpdateTokenListCommand(string[] allowList, ReEvalutionListEntry[] reevaluationList, string authToken)
        {
            return new UpdateTokenListCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.UpdateTokenList.Params { AllowList = allowList, ReevalutionList = reevaluationList },
            };
        }

        public Task<bool> UpdateTokenListsAsync(string[] allowList, ReEvalutionListEntry[] reevaluationList, string authToken = null, CancellationToken token = default)
        {
            // A single update goes through RunSetCommandAsync and returns true once it completes.
            return RunSetCommandAsync(CreateUpdateTokenListCommand(allowList, reevaluationList, authToken), DefaultTimeout, token);
        }

        public Task<IssueTokenResult> IssueTokenAsync(TokenType tokenType, IssueScope[] scopes, string authToken = null, CancellationToken token = default)
        {
            // Same command as the overload below, minus TokenAccessId.
            var command = new IssueTokenCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.IssueToken.Params { TokenType = tokenType, IssueScope = scopes },
            };
            return RunCommandAsync<IssueTokenResult>(command, DefaultTimeout, token);
        }

        public Task<IssueTokenResult> IssueTokenAsync(TokenType tokenType, IssueScope[] scopes, Guid accessId, string authToken = null, CancellationToken token = default)
        {
            // The only difference from the overload above is that TokenAccessId carries accessId.
            var command = new IssueTokenCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.IssueToken.Params { TokenType = tokenType, IssueScope = scopes, TokenAccessId = accessId },
            };
            return RunCommandAsync<IssueTokenResult>(command, DefaultTimeout, token);
        }

        /// <summary>
        /// Shared by FileRequestAsync and the batch overload, so both build the file request the
        /// same way.
        /// </summary>
        private static FileServerRequestCommandDto CreateFileServerRequestCommand(string method, string uri, byte[] content, string authToken)
        {
            return new FileServerRequestCommandDto
            {
                AuthToken = authToken,
                Params = new CommandsData.FileServerRequest.Params { Method = method, Uri = uri, Content = content },
            };
        }

        public Task<FileServerRequestResult> FileRequestAsync(string method, string uri, byte[] content, string authToken = null, CancellationToken token = default)
        {
            // File requests wait LongTimeout.
            return RunCommandAsync<FileServerRequestResult>(CreateFileServerRequestCommand(method, uri, content, authToken), LongTimeout, token);
        }

        public Task<GetFwUpdateMetadataResult> GetFwUpdateMetadataAsync(string authToken = null, CancellationToken token = default)
        {
            return RunCommandAsync<GetFwUpdateMetadataResult>(new GetFwUpdateMetadataCommandDto { AuthToken = authToken }, DefaultTimeout, token);
        }

        public Task<(FileServerRequestResult fileCallResult, bool updatedSuccessful)> FileRequestAndUpdateTokenListAsync(string method, string uri, byte[] content, string[] allowList, ReEvalutionListEntry[] reevaluationList, string authToken = null, CancellationToken token = default)
        {
            // Both commands are built with the same authToken.
            return FileRequestAndUpdateTokenListAsync(
                CreateFileServerRequestCommand(method, uri, content, authToken),
                CreateUpdateTokenListCommand(allowList, reevaluationList, authToken),
                token);
        }

        /// <summary>
        /// The batch reply holds one element per command, matched by id. An error on the file
        /// request throws; an error on the token list update gives updatedSuccessful false.
        /// </summary>
        public async Task<(FileServerRequestResult fileCallResult, bool updatedSuccessful)> FileRequestAndUpdateTokenListAsync(FileServerRequestCommandDto fileServerRequest, UpdateTokenListCommandDto updateTokenList, CancellationToken token = default)
        {
            // Replies are matched by id below, so the order of this array does not decide which
            // result is which.
            var commands = new BaseCommandDto[] { fileServerRequest, updateTokenList };
            // response is the raw batch reply text; it is parsed here, not in the base class.
            var response = await RunMultiCommandAsync(commands, LongTimeout, token).ConfigureAwait(false);

            // These defaults hold when the batch reply lacks an element: a missing file reply
            // leaves fileCallResult null without throwing, and a missing token list reply leaves
            // updatedSuccessful false.
            FileServerRequestResult fileCallResult = null;
            bool updatedSuccessful = false;
            var replies = JToken.Parse(response);
            // A single object instead of an array is wrapped, so a batch reply with one element is
            // handled the same way as a full array.
            foreach (var reply in replies is JArray array ? (IEnumerable<JToken>)array : new[] { replies })
            {
                var id = reply.Value<int>("id");
                // Example: with ids 7 and 8, the element with id 7 is the file reply and the one
                // with id 8 is the update; an element with id 9 matches neither and is skipped.
                if (id == fileServerRequest.Id)
                {
                    var fileReply = reply.ToObject<ResultDto<FileServerRequestResult>>();
                    // Throwing here also drops any token list outcome already read from an earlier
                    // element of the same batch.
                    if (!fileReply.IsSuccess)
                    {
                        throw new JsonRPCException($"Json RPC Command {fileServerRequest.Method} ({fileServerRequest.Id}) returned an error: {fileReply.Error}");
                    }

                    fileCallResult = fileReply.Result;
                }
                else if (id == updateTokenList.Id)
                {
                    // Only IsSuccess of the update is kept; its result body is read as object and
                    // discarded.
                    updatedSuccessful = reply.ToObject<ResultDto<object>>().IsSuccess;
                }
            }

            return (fileCallResult, updatedSuccessful);
        }

        public Task ConfirmAccessPropertyEnrollmentAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default)
        {
            var command = new ConfirmAccessPropertyEnrollmentCommandDto
            {
                AuthToken = authToken,
                Params = new ConfirmAccessPropertyEnrollmentParamsDto { AccessPropertyId = accessPropertyId, SessionId = sessionId },
            };
            // Plain Task: the awaited reply's result is not read.
            return RunCommandAsync(command, DefaultTimeout, token);
        }

        public Task DeleteAccessPropertiesAsync(IEnumerable<Guid> accessPropertyIds, string authToken, CancellationToken token = default)
        {
            // A null id sequence becomes an empty list; otherwise the sequence is enumerated once
            // with ToList while the command is built.
            var command = new DeleteAccessPropertiesCommandDto
            {
                AuthToken = authToken,
                Params = new DeleteAccessPropertiesParamsDto { AccessPropertyIds = accessPropertyIds?.ToList() ?? new List<Guid>() },
            };
            // Plain Task: the awaited reply's result is not read.
            return RunCommandAsync(command, DefaultTimeout, token);
        }

        public Task<QuitAccessPropertyEnrollmentResponseDto> QuitAccessPropertyEnrollmentAsync(Guid accessPropertyId, int sessionId, string authToken, CancellationToken token = default)
        {
            var command = new QuitAccessPropertyEnrollmentCommandDto
            {
                AuthToken = authToken,
                Params = new QuitAccessPropertyEnrollmentParamsDto { AccessPropertyId = accessPropertyId, SessionId = sessionId },
            };
            // Returns the typed quit response from the reply.
            return RunCommandAsync<QuitAccessPropertyEnrollmentResponseDto>(command, DefaultTimeout, token);
        }

        public Task<GetStoredAccessPropertiesResponseDto> GetStoredAccessPropertiesAsync(string authToken, CancellationToken token = default)
        {
            // authToken has no default; the command has no params.
            return RunCommandAsync<GetStoredAccessPropertiesResponseDto>(new GetStoredAccessPropertiesCommandDto { AuthToken = authToken }, DefaultTimeout, token);
        }

        public Task<GetLocalModeUpdateStateResult> GetLocalUpdateStateAsync(CancellationToken token = default)
        {
            return RunCommandAsync<GetLocalModeUpdateStateResult>(new GetLocalModeUpdateStateCommandDto(), DefaultTimeout, token);
        }

        public Task<StartLocalUpdateResult> StartLocalUpdateAsync(string fileHeader, Version upVers, int maxChunkSize, CancellationToken token = default)
        {
            // A null upVers sends a null Upvers; otherwise Version.ToString is used, so new
            // Version(1, 2, 3) becomes "1.2.3".
            var command = new StartLocalUpdateCommandDto
            {
                Params = new CommandsData.StartLocalUpdate.Params
                {
                    Header = fileHeader,
                    Upvers = upVers?.ToString(),
                    MaxChunkSize = maxChunkSize,
                },
            };
            // Starting a local update waits LongTimeout.
            return RunCommandAsync<StartLocalUpdateResult>(command, LongTimeout, token);
        }

        public Task<GetMissingChunksResult> GetMissingChunksAsync(CancellationToken token = default)
        {
            return RunCommandAsync<GetMissingChunksResult>(new GetMissingChunksCommandDto(), DefaultTimeout, token);
        }

        public async Task<Dictionary<string, string>> GetReplaceListAsync(string authToken, CancellationToken token = default)
        {
            // Returns only the ReplaceList, or null when the reply has no result.
            var result = await RunCommandAsync<GetReplaceTokenListResult>(new GetReplaceTokenListCommandDto { AuthToken = authToken }, DefaultTimeout, token).ConfigureAwait(false);
            return result?.ReplaceList;
        }

        public Task<bool> EnableBleUpdateServiceAsync(string authToken, CancellationToken token = default)
        {
            // Enable and disable are separate commands with no params; both go through
            // RunSetCommandAsync.
            return RunSetCommandAsync(new EnableBleUpdateServiceCommandDto { AuthToken = authToken }, DefaultTimeout, token);
        }

        public Task<bool> DisableBleUpdateServiceAsync(string authToken, CancellationToken token = default)
        {
            return RunSetCommandAsync(new DisableBleUpdateServiceCommandDto { AuthToken = authToken }, DefaultTimeout, token);
        }

        public Task<object> GenericCommandAsync(string commandName, object commandParams, string authToken, CancellationToken token = default)
        {
            // No command-specific checks or defaults: the name, params and token are passed
            // through as given, and the result is not converted to a typed object.
            return RunCommandAsync<object>(new GenericCommandDto(commandName, commandParams) { AuthToken = authToken }, DefaultTimeout, token);
        }
    }
}
