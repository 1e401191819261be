/*
 * Client for the function operations of the currently selected system. It builds REST paths of the
 * form System/{systemId}/Function/..., reads them through the data-access layer and a cache keyed
 * by those paths, and posts changes. Creating or updating functions clears the whole cache so that
 * later reads fetch again. Executing a function either asks the server to run it or, for firmware
 * that needs encrypted commands, checks the system keys for the device and sends an encrypted
 * action through the command client. Successful device executions, webhooks and Alexa smart-lock
 * updates are recorded as access logs that are serialized, encrypted per device, Base64-encoded
 * and handed to the system client.
 */
namespace callerio.biOnyx.Mobile.Core.Services.Function
{
    using callerio.biOnyx.Mobile.Core.Caching;
    using callerio.biOnyx.Mobile.Core.DataAccess;
    using callerio.biOnyx.Mobile.Core.Services.Device;
    using callerio.biOnyx.Shared.Constants;
    using callerio.biOnyx.Shared.Models.CommandsData.ExecApiCall;
    using callerio.biOnyx.Shared.Models.Device;
    using callerio.biOnyx.Shared.Models.DTO.Function;
    using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
    using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1;
    using Microsoft.Extensions.Logging;
    using Mobile.Core.AccessLog;
    using Mobile.Core.AppState;
    using Mobile.Core.JsonRpcChannelClientProvider;
    using Mobile.Core.Services.EncryptedCommands;
    using Mobile.Core.Services.System;
    using Mobile.Core.Services.User;
    using Newtonsoft.Json;
    using Shared.Helpers;
    using Shared.Models.DTO.Alexa;
    using Shared.Models.DTO.Log;
    using Shared.Models.DTO.Relay;
    using Shared.Models.Encryption;
    using Shared.Models.Encryption.Enricher;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Globalization;
    using global::System.Text;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using Shared.Models.IoT.Messages.AccessLog;

    /// <summary>
    /// Every URL builder here reads the current system id from appStateService at call time, so
    /// results follow whichever system is selected when each method runs.
    /// </summary>
    public class FunctionServiceClientBionyxMode : IFunctionServiceClient
    {
        private readonly IDataAccess dataAccess;
        private readonly CachingService cachingService;
        private readonly IAppStateService appStateService;
        private readonly IJsonRpcChannelClientProvider jsonRpcChannelClientProvider;
        private readonly IDeviceServiceClient deviceClient;
        private readonly IUserServiceClient userClient;
        private readonly ISystemServiceClient systemClient;
        private readonly IEncryptedCommandsServiceClient encryptedCommandsServiceClient;
        /// <summary>
        /// Key provider for encrypting access logs; InitKeyProviderAsync is called on it before
        /// every encryption.
        /// </summary>
        private readonly IEncryptionKeyProvider encryptionKeyFactory;
        /// <summary>
        /// Only used to create the logger handed to each CryptoEnricher.
        /// </summary>
        private readonly ILoggerFactory loggerFactory;

        /// <summary>
        /// Controller segment placed after System/{systemId}/ in every URL built here.
        /// </summary>
        private const string RestController = "Function";

        public FunctionServiceClientBionyxMode(
            IDataAccess dataAccess,
            CachingService cachingService,
            IAppStateService appStateService,
            IDeviceServiceClient deviceClient,
            IUserServiceClient userClient,
            ISystemServiceClient systemClient,
            IJsonRpcChannelClientProvider jsonRpcChannelClientProvider,
            IEncryptedCommandsServiceClient encryptedCommandsServiceClient,
            IEncryptionKeyProvider encryptionKeyFactory,
            ILoggerFactory loggerFactory)
        {
            // Every dependency is checked here, so a missing registration fails at construction
            // rather than on first use.
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.cachingService = cachingService ??
                throw new ArgumentNullException(nameof(cachingService));
            this.appStateService = appStateService ??
                throw new ArgumentNullException(nameof(appStateService));
            this.jsonRpcChannelClientProvider = jsonRpcChannelClientProvider ??
                throw new ArgumentNullException(nameof(jsonRpcChannelClientProvider));
            this.deviceClient = deviceClient ?? throw new ArgumentNullException(nameof(deviceClient));
            this.systemClient = systemClient ?? throw new ArgumentNullException(nameof(systemClient));
            this.userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            this.encryptedCommandsServiceClient = encryptedCommandsServiceClient ??
                throw new ArgumentNullException(nameof(encryptedCommandsServiceClient));
            this.encryptionKeyFactory = encryptionKeyFactory ??
                throw new ArgumentNullException(nameof(encryptionKeyFactory));
            this.loggerFactory = loggerFactory ??
                throw new ArgumentNullException(nameof(loggerFactory));
        }

        public async Task<IEnumerable<FunctionOverviewDTO>> GetFunctionOverviewForCurrentSystemAsync(bool refresh = false)
        {
            // GetOverviewUrl dereferences the current system id with .Value, so this throws
            // InvalidOperationException when no system is selected, before any cache work.
            var url = this.GetOverviewUrl();

            // With refresh the whole cache is cleared, not just this key, so every cached list and
            // detail is fetched again on next access.
            if (refresh)
            {
                this.InvalidateCache();
            }

            // The URL doubles as cache key; the GET is passed as a delegate, and GetAndUpdateAsync
            // decides when it runs.
            return await this.cachingService.GetAndUpdateAsync(url, () =>
                this.dataAccess.GetAsync<IEnumerable<FunctionOverviewDTO>>(url)).ConfigureAwait(true);
        }

        public async Task<IEnumerable<FunctionOverviewDTO>> CreateFunctionsAsync(
            IEnumerable<FunctionCreationDTO> functions)
        {
            // If no system is selected, the nullable id interpolates as empty, giving
            // System//Function.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}";

            var result = await
                this.dataAccess.PostWithResultAsync<IEnumerable<FunctionOverviewDTO>, IEnumerable<FunctionCreationDTO>>(url, functions).ConfigureAwait(true);

            // Cleared only after the POST returns; if the POST throws, the cache is left as it
            // was.
            this.InvalidateCache();

            return result;
        }

        public async Task<IEnumerable<FunctionOverviewAccessPointDTO>> GetFunctionsWithAccessPointsForCurrentSystemAsync()
        {
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/accesspoints";

            // Cached under its own accesspoints key, separate from the overview key, though
            // InvalidateCache clears both.
            return await this.cachingService.GetAndUpdateAsync(url, () =>
                this.dataAccess.GetAsync<IEnumerable<FunctionOverviewAccessPointDTO>>(url)).ConfigureAwait(true);
        }

        public async Task<FunctionDetailsShortDTO> GetFunctionDetailsAsync(int functionId)
        {
            var url = this.GetDetailsUrl(functionId);

            // Details are cached per function id; InvalidateFunctionDetailsCache removes these
            // entries by rebuilding the same URL.
            return await this.cachingService.GetAndUpdateAsync(url, () =>
                this.dataAccess.GetAsync<FunctionDetailsShortDTO>(url)).ConfigureAwait(true);
        }

        public async Task<FunctionDetailsShortDTO> GetFunctionDetailsForRelayAsync(
            IDataAccess dataAccessGoodNature,
            string deviceId,
            int relayNumber)
        {
            // The fetch uses the data access passed in, not the injected one, but the entry lives
            // in the shared cache; InvalidateFunctionDetailsCache does not build this relay-based
            // key.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/details/{deviceId}/relay/{relayNumber}";

            return await this.cachingService.GetAndUpdateAsync(url, () =>
                dataAccessGoodNature.GetAsync<FunctionDetailsShortDTO>(url)).ConfigureAwait(true);
        }

        public async Task<bool> ExecuteFunctionAsync(FunctionDetailsShortDTO functionDetails)
        {
            // The device's firmware API version decides which execution path is taken.
            var deviceVersion = await this.deviceClient.GetDeviceVersionAsync(functionDetails.DeviceId).ConfigureAwait(true);

            // Server path: the execute endpoint runs the function and its bool is returned
            // directly, with no access log written here.
            if (!DeviceVersionHelper.RequiresEncryptedExecuteFunctionCommand((FirmwareAppApiVersion)deviceVersion.FirmwareAppApiVersion))
                return await this.dataAccess.PostWithResultAsync<bool, object>(
                    $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{functionDetails.Id}/execute", null).ConfigureAwait(true);

            // Encrypted path: device information is loaded and the system keys for that device are
            // checked before any command is sent.
            var deviceInfo = await this.deviceClient.GetDeviceInformationAsync(functionDetails.DeviceId, true).ConfigureAwait(true);
            await this.jsonRpcChannelClientProvider.CheckSystemKeysForDeviceAsync(deviceInfo).ConfigureAwait(false);

            // The operation code is always that of ImpulseOpenLatch (2), whatever
            // functionDetails.RelayOperation holds; that property only feeds the logged operation
            // name below.
            var operation = GetDeviceFunctionAction(RelayOperationEnum.ImpulseOpenLatch);
            // The action id is the relay number's digits followed by the operation digit, parsed
            // as a number. For example, relay 3 gives "32", so 32. A negative relay number or a
            // result above 65535 makes Convert.ToUInt16 throw.
            var actionId = Convert.ToUInt16(
                $"{functionDetails.RelayNumber}{operation}", CultureInfo.InvariantCulture);
            // Written back onto the caller's object, so whoever holds functionDetails also sees
            // the action id that was sent.
            functionDetails.ActionId = actionId;

            var result = await
                this.encryptedCommandsServiceClient.ExecuteActionAsync(deviceInfo.FirmwareAppApiVersion, functionDetails.DeviceId, actionId).ConfigureAwait(true);
            // The user is loaded even when the command failed; it is only needed for logging.
            var loggedOnUser = await this.userClient.GetCurrentUserAsync(false).ConfigureAwait(true);

            // A null result counts as failure rather than throwing.
            var success = result is not null && result.IsSuccessful;

            // Logs are written only when the command succeeded and a user is logged on; otherwise
            // the success flag is still returned.
            if (success && loggedOnUser is not null)
            {
                var operationName = AccessLogHelper.GetFunctionOperationName(
                    functionDetails.Type, functionDetails.RelayOperation);

                // The log text joins the function name and the operation name with the "<op>"
                // marker.
                var accessLog = AccessLogBuilder.BuildRelayAccessLog(actionId, functionDetails.Name + "<op>" + operationName, loggedOnUser.UserId, loggedOnUser.DisplayName);

                await this.CreateEncryptedLogAsync(functionDetails.DeviceId, accessLog).ConfigureAwait(true);

                // After the relay log, the Alexa smart-lock state is updated, which may add a
                // second access log.
                await this.NotifyAlexaAndCreateAccessLogAsync(
                    functionDetails.DeviceId, functionDetails.RelayNumber, functionDetails.Name, loggedOnUser.UserId, loggedOnUser.DisplayName).ConfigureAwait(true);
            }

            return success;
        }

        public async Task<int?> ExecuteFunctionWebhookAsync(
            string deviceId,
            int? functionId,
            string? functionName,
            FunctionWebhookDefinitionDTO functionWebhookDefinition)
        {
            // There is no firmware version check here: webhooks always go through the encrypted
            // command client after the system key check.
            var deviceInfo = await this.deviceClient.GetDeviceInformationAsync(deviceId, true).ConfigureAwait(true);
            await this.jsonRpcChannelClientProvider.CheckSystemKeysForDeviceAsync(deviceInfo).ConfigureAwait(false);

            ExecApiCallCommandResultDto result = await
                this.encryptedCommandsServiceClient.ExecuteFunctionWebhookAsync(deviceInfo.FirmwareAppApiVersion, deviceId, functionWebhookDefinition).ConfigureAwait(true);
            var user = await this.userClient.GetCurrentUserAsync(false).ConfigureAwait(true);

            // Logs only when the device reports a successful API call and a user is logged on; a
            // null result or response skips logging.
            if (result?.ApiCallResponse?.Success == true && user is not null)
            {
                // Only the host of the webhook URL goes into the log. new Uri throws for a
                // relative or malformed URL, and this happens after the webhook has already run.
                var accessLog = AccessLogBuilder.BuildWebHookCallAccessLog(
                    functionName, new Uri(functionWebhookDefinition.Url).Host, result.ApiCallResponse.Code, user.UserId, user.DisplayName);

                await this.CreateEncryptedLogAsync(deviceId, accessLog).ConfigureAwait(true);
            }

            // A code is returned even when Success is false, so a non-null value does not mean
            // success; null means the result or its response was missing.
            return result?.ApiCallResponse?.Code;
        }

        public async Task NotifyAlexaAndCreateAccessLogAsync(
            string deviceId,
            int relayNumber,
            string functionName,
            Guid userId,
            string userName)
        {
            // The request carries only the relay number for the smart-lock update.
            var delta = new UpdateAlexaSmartLockStateRequestDTO
            {
                RelayNumber = relayNumber
            };

            var updateAlexaResponse = await this.deviceClient.UpdateAlexaSmartLockStateAsync(
                deviceId, delta).ConfigureAwait(true);

            // An access log is written only when the device service reports that the smart-lock
            // state was actually updated.
            if (updateAlexaResponse.DidUpdateSmartLockState)
            {
                // The log names the Alexa endpoint built from the device id and relay number, plus
                // the status returned by the update.
                var alexaSmartLockId = AlexaHelper.CreateEndpointId(deviceId, relayNumber);

                var accessLog = AccessLogBuilder.BuildAlexaAccessLog(
                    functionName,
                    userId,
                    userName,
                    alexaSmartLockId,
                    updateAlexaResponse.ResponseStatus);

                await this.CreateEncryptedLogAsync(deviceId, accessLog).ConfigureAwait(true);
            }
        }

        private async Task CreateEncryptedLogAsync(
            string deviceId,
            AccessLogMessageDTOPositive accessLog)
        {
            // Newtonsoft serializes the log to JSON, so the encrypted payload is that JSON text.
            var encryptedAccessLog = await this.EncryptedAccessLogAsync(deviceId, JsonConvert.SerializeObject(accessLog)).ConfigureAwait(true);
            var accessLogDto = new CreateEnryptedLogDTO
            {
                DeviceId = deviceId,
                Type = CreateEnryptedLogDTO.LogType.AccessLog,
                EncryptedLog = encryptedAccessLog
            };
            // The returned task is not awaited; this method finishes once the call has been
            // started.
            this.systemClient.CreateEncryptedLogAsync(accessLogDto);
        }


        private async Task<string> EncryptedAccessLogAsync(string deviceId, string serializedLog)
        {
            // Initialization runs on every log written, ahead of creating the enricher.
            await this.encryptionKeyFactory.InitKeyProviderAsync().ConfigureAwait(true);
            // The JSON is UTF-8 encoded, then encrypted by a CryptoEnricher set up with the
            // access-log encryption data for this device. The resulting blob is Base64-encoded to
            // fit the string EncryptedLog field.
            return Convert.ToBase64String(new CryptoEnricher(
                this.encryptionKeyFactory,
                EncryptionDataProvider.CreateForAccessLog(deviceId),
                this.loggerFactory.CreateLogger<CryptoEnricher>()).CreateBlob(Encoding.UTF8.GetBytes(serializedLog)));
        }

        /// <summary>
        /// Uses .Value, so it throws when no system is selected, unlike the other builders, which
        /// interpolate a null id as empty.
        /// </summary>
        private string GetOverviewUrl() => GetFunctionOverviewUrl(this.appStateService.GetCurrentSystemId()!.Value);

        private string GetDetailsUrl(int functionId) => $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{functionId}/details";

        /// <summary>
        /// Static, so the overview path can be built for any given system id.
        /// </summary>
        private static string GetFunctionOverviewUrl(Guid systemId) => $"System/{systemId}/{RestController}/overview";

        private string GetIsDeviceCurrentlyAllowedToTriggerFunctionUrl(string deviceId) => $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/allowedToTriggerFunction";

        /// <summary>
        /// Clears the entire cache, including overview, access-point lists and all details entries.
        /// </summary>
        public void InvalidateCache()
        {
            this.cachingService.Clear();
        }

        /// <summary>
        /// Removes only the details entries for the given ids under the current system id;
        /// relay-keyed details and other systems' entries stay cached.
        /// </summary>
        public void InvalidateFunctionDetailsCache(IEnumerable<int> functionIds)
        {
            foreach (var functionId in functionIds)
            {
                var url = this.GetDetailsUrl(functionId);
                this.cachingService.Remove(url);
            }
        }

        /// <summary>
        /// Appends the device id to the overview URL and bypasses the cache, so each call reaches
        /// the data layer.
        /// </summary>
        public async Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForDeviceAsync(string deviceId) =>
            await this.dataAccess.GetAsync<IEnumerable<FunctionOverviewDTO>>(this.GetOverviewUrl() + "/" + deviceId).ConfigureAwait(true);

        public async Task UpdateFunctionAsync(FunctionOverviewAccessPointDTO function, string? deviceId = null)
        {
            // A null or empty device id selects the system-wide update endpoint; otherwise the
            // device-specific one is used.
            if (string.IsNullOrEmpty(deviceId))
            {
                await this.dataAccess.PostAsync(
                    $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/update", function).ConfigureAwait(true);
            }
            else
            {
                await this.dataAccess.PostAsync(
                    $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/update", function).ConfigureAwait(true);
            }

            // The whole cache is cleared after either update, so later reads fetch the changed
            // data.
            this.InvalidateCache();
        }

        /// <summary>
        /// No cache invalidation follows this POST; callers that need fresh lists pass refresh or
        /// call InvalidateCache.
        /// </summary>
        public async Task AssignFunctionsOfControllerToAccessPointsAsync(string deviceId, IEnumerable<int> accessPointIds)
        {
            await this.dataAccess.PostAsync(
                $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/addAccessPoints", accessPointIds).ConfigureAwait(true);
        }

        /// <summary>
        /// Same pattern as adding, with the removeAccesspoints endpoint and no cache invalidation.
        /// </summary>
        public async Task RemoveFunctionsForAccessPointsAsync(string deviceId, IEnumerable<int> accessPointIds)
        {
            await this.dataAccess.PostAsync(
                $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/removeAccesspoints", accessPointIds).ConfigureAwait(true);
        }

        public Task<FunctionNameExistsResponseDTO> FunctionNameExistsAsync(
            string functionName, FunctionTypeEnum functionType)
        {
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/exists";
            // Sent as query parameters, with the function type as its enum name.
            var dictionary = new Dictionary<string, string>
            {
                {"name", functionName},
                {"functionType", functionType.ToString()}
            };

            // Not cached, so each name check queries the server.
            return this.dataAccess.GetAsync<FunctionNameExistsResponseDTO>(url, dictionary);
        }

        public Task<IEnumerable<string>> GetFunctionNamesForSystemAsync()
        {
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/names";

            return this.dataAccess.GetAsync<IEnumerable<string>>(url);
        }

        public Task<bool?> IsDeviceCurrentlyAllowedToTriggerFunctionAsync(string deviceId)
        {
            // The method is not async, so the exception is thrown by the call itself rather than
            // from a returned task.
            if (deviceId == null)
                throw new ArgumentNullException(nameof(deviceId));

            var url = this.GetIsDeviceCurrentlyAllowedToTriggerFunctionUrl(deviceId);

            // The nullable result type lets a null answer pass through to the caller.
            return this.dataAccess.GetAsync<bool?>(url);
        }

        /// <summary>
        /// Maps a relay operation to its one-digit code used in action ids; any value other than
        /// the three listed throws InvalidOperationException.
        /// </summary>
        private static int GetDeviceFunctionAction(RelayOperationEnum relayOperation)
        {
            switch (relayOperation)
            {
                case RelayOperationEnum.Deactivated:
                    return 0;
                case RelayOperationEnum.OpenLatchPermanently:
                    return 1;
                case RelayOperationEnum.ImpulseOpenLatch:
                    return 2;
                default:
                    throw new InvalidOperationException($"RelayOperationHelper.GetDeviceFunctionAction: RelayOperation: {relayOperation} is not supported!");
            }
        }

        public Task<IReadOnlyList<ThirdPartyClientDTO>> GetThirdPartyClientsAsync()
        {
            var systemId = this.appStateService.GetCurrentSystemId();

            // With no selected system, an empty list is returned and the system client is not
            // called.
            if (systemId is null)
            {
                return Task.FromResult<IReadOnlyList<ThirdPartyClientDTO>>(Array.Empty<ThirdPartyClientDTO>());
            }

            return this.systemClient.GetThirdPartyClientsAsync(systemId.Value);
        }

        /// <summary>
        /// Completes at once with a finished task; nothing is sent for the device.
        /// </summary>
        public Task DetectAndPrepareNewRelayFunctionsAsync(string deviceId, int duration)
        {
            return Task.FromResult(true);
        }
    }
}
