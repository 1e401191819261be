/*
 * Builds a rule set for each controller from several backend services and delivers it to that
 * device, recording a synchronization state for each device as it goes. The public update methods
 * call CreateDeviceRulesAsync, which fills a RuleSetBuilder in a fixed order: relay rules,
 * function webhooks, digital inputs, unassigned access properties, and then the notification
 * outputs shared by all rules and the default rule. UpdateDeviceAsync then marks the device
 * Synchronizing and skips it if it is offline. It sends the timezone when needed, picks the
 * encrypted-command or shared-document channel from the firmware API version, and ends in
 * Synchronized or NotSynchronized. Every URL and cache key is scoped to the current system id
 * taken from the app state service, and the device-rule cache entries are invalidated only by the
 * whole-system update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AccessLog;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.NotificationApi;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.Services.TimeSchedule;
using Newtonsoft.Json;
using System.Diagnostics;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.SharedDocumentChannelClientProvider;
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Debugging;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
using callerio.biOnyx.Shared.Models.Extensions;
using callerio.biOnyx.Shared.Models.RuleSets;
using callerio.biOnyx.Shared.Models.RuleSets.Filters;
using callerio.biOnyx.Shared.Models.RuleSets.Inputs;
using callerio.biOnyx.Shared.Models.RuleSets.Outputs;
using callerio.biOnyx.Shared.Models.RuleSets.Serialization;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.IoT.Messages.SharedDocuments;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Core.Services.DeviceRules
{
    /// <summary>
    /// Implements IDeviceRulesServiceClient by assembling rule sets on the client side and pushing
    /// them to each controller, instead of only reading rules from the backend.
    /// </summary>
    public class DeviceRulesServiceClientBionyxMode : IDeviceRulesServiceClient
    {
        /// <summary>
        /// Path segment shared by every REST URL built in this class; the same strings also serve
        /// as cache keys.
        /// </summary>
        private const string RestController = "DeviceRules";
        private const string Tag = "DeviceRulesServiceClientBionyxMode";

        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;
        private readonly ISharedDocumentChannelClientProvider sharedDocumentChannelClient;
        /// <summary>
        /// Wrapped in a provider whose ServiceClient is read at each send, so the client in use is
        /// resolved at call time rather than at construction.
        /// </summary>
        private readonly IServiceClientProvider<IEncryptedCommandsServiceClient> encryptedCommandsProvider;
        private readonly IDeviceServiceClient deviceClient;
        private readonly IFunctionServiceClient functionServiceClient;
        private readonly IAccessPropertyServiceClient accessPropertyServiceClient;
        private readonly ISystemServiceClient systemServiceClient;
        private readonly IFunctionWebhookServiceClient functionWebhookServiceClient;
        private readonly INotificationHookServiceClient notificationHookServiceClient;
        /// <summary>
        /// Holds the device-rule and unassigned-access-property responses under their URLs;
        /// InvalidateDeviceRuleCache removes exactly these two keys.
        /// </summary>
        private readonly CachingService cachingService;
        private readonly IIotDeviceStatusService iotDeviceStatusService;
        private readonly IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleServiceClientProvider;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly ILogger<DeviceRulesServiceClientBionyxMode> logger;

        /// <summary>
        /// Re-reads the provider on every access, so each time-schedule query uses whatever client
        /// the provider holds at that moment.
        /// </summary>
        private ITimeScheduleServiceClient TimeScheduleServiceClient =>
            timeScheduleServiceClientProvider.ServiceClient;

        /// <summary>
        /// Used only to read the notification API status; the third-party key is fetched through
        /// the separately injected systemServiceClient instead.
        /// </summary>
        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;

        public DeviceRulesServiceClientBionyxMode(IDataAccess dataAccess,
            IAppStateService appStateService,
            ISharedDocumentChannelClientProvider sharedDocumentChannelClient,
            IServiceClientProvider<IEncryptedCommandsServiceClient> encryptedCommandsProvider,
            IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleServiceClientProvider,
            IServiceClientProvider<ISystemServiceClient> systemClientProvider,
            IDeviceServiceClient deviceClient,
            IFunctionServiceClient functionServiceClient,
            ISystemServiceClient systemServiceClient,
            IFunctionWebhookServiceClient functionWebhookServiceClient,
            INotificationHookServiceClient notificationHookServiceClient,
            IAccessPropertyServiceClient accessPropertyServiceClient,
            CachingService cachingService,
            IIotDeviceStatusService iotDeviceStatusService,
            ILoggerFactory loggerFactory)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.sharedDocumentChannelClient = sharedDocumentChannelClient ??
                                               throw new ArgumentNullException(nameof(sharedDocumentChannelClient));
            this.encryptedCommandsProvider = encryptedCommandsProvider ?? throw new ArgumentNullException(nameof(encryptedCommandsProvider));
            this.deviceClient = deviceClient ?? throw new ArgumentNullException(nameof(deviceClient));
            this.functionServiceClient = functionServiceClient ?? throw new ArgumentNullException(nameof(functionServiceClient));
            this.systemServiceClient = systemServiceClient;
            this.functionWebhookServiceClient = functionWebhookServiceClient ?? throw new ArgumentNullException(nameof(functionWebhookServiceClient));
            this.notificationHookServiceClient =
                notificationHookServiceClient ?? throw new ArgumentNullException(nameof(notificationHookServiceClient));
            this.accessPropertyServiceClient = accessPropertyServiceClient ?? throw new ArgumentNullException(nameof(accessPropertyServiceClient));
            this.cachingService = cachingService ?? throw new ArgumentNullException(nameof(cachingService));
            this.iotDeviceStatusService = iotDeviceStatusService ?? throw new ArgumentNullException(nameof(iotDeviceStatusService));
            this.timeScheduleServiceClientProvider = timeScheduleServiceClientProvider ?? throw new ArgumentNullException(nameof(timeScheduleServiceClientProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            logger = loggerFactory.CreateLogger<DeviceRulesServiceClientBionyxMode>();
        }

        /// <summary>
        /// Rebuilds and sends rule sets for every controller of the current system. All rule sets
        /// are built one after another before any is sent, so a failure while building stops the
        /// run before any device changes state.
        /// </summary>
        public async Task UpdateDeviceRulesSharedDocumentForCurrentSystemAsync()
        {
            using var debugMonitor = DebugMonitor.ForThisMethod();

            // Clears the cached device rules and unassigned access properties first, so the builds
            // below reload them from the backend and reflect the latest assignments.
            InvalidateDeviceRuleCache();

            var deviceIds = (await deviceClient.GetDeviceOverviewForCurrentSystemAsync().ConfigureAwait(true))
                .GetControllerIds();

            var deviceRules = new Dictionary<string, RuleSetDto>();

            // Dictionary.Add throws on a repeated id, so each controller id must appear once in
            // the overview.
            foreach(var deviceId in deviceIds)
            {
                var ruleSet = await CreateDeviceRulesAsync(deviceId).ConfigureAwait(false);
                deviceRules.Add(deviceId, ruleSet);
            }
            
            // Sends all rule sets concurrently; Task.WhenAll waits for every send and then
            // surfaces the first failure, after each failed device has already been marked
            // NotSynchronized in UpdateDeviceAsync.
            await Task.WhenAll(deviceRules.Select(x => UpdateDeviceAsync(x.Key, x.Value))).ConfigureAwait(false);

            debugMonitor.Complete("Success");
        }

        /// <summary>
        /// Fetches the device overview again on every call and returns false when the device is
        /// missing from it, which makes UpdateDeviceAsync try to send the timezone.
        /// </summary>
        private async Task<bool> IsTimezoneSentToDeviceAsync(string deviceId)
        {
            var device = (await deviceClient.GetDeviceOverviewForCurrentSystemAsync().ConfigureAwait(true))
                .FirstOrDefault(d => d.Id == deviceId);
            return device != null && device.IsTimezoneSentToDevice;
        }

        /// <summary>
        /// Single-device variant: it does not invalidate the cache, so the system-wide device rules
        /// may come from the cached copy.
        /// </summary>
        public async Task UpdateDeviceRulesSharedDocumentByDeviceIdAsync(string deviceId)
        {
            var ruleSetDto = await CreateDeviceRulesAsync(deviceId).ConfigureAwait(false);
            await UpdateDeviceAsync(deviceId, ruleSetDto).ConfigureAwait(false);
        }

        /// <summary>
        /// Moves the device through Synchronizing and then to Synchronized or NotSynchronized. An
        /// offline device, a failed timezone send, a failed rule send or any exception all end in
        /// NotSynchronized.
        /// </summary>
        private async Task UpdateDeviceAsync(string deviceId, RuleSetDto ruleSetDto)
        {
            try
            {
                if (Debugger.IsAttached)
                {
                    JsonConvert.SerializeObject(ruleSetDto);
                }

                using var debugMonitor = DebugMonitor.ForThisMethod();

                await SetSynchronizationStateAsync(deviceId, SynchronizationStateEnum.Synchronizing)
                    .ConfigureAwait(true);

                // An offline device is not contacted at all and is left NotSynchronized.
                if (iotDeviceStatusService.GetDeviceOnlineStatus(deviceId) == DeviceOnlineStatus.OFFLINE)
                {
                    await SetSynchronizationStateAsync(deviceId, SynchronizationStateEnum.NotSynchronized)
                        .ConfigureAwait(true);
                    return;
                }

                // Starts as true, so a device that needs neither the timezone step nor the
                // encrypted rule command finishes as Synchronized without receiving anything here.
                var success = true;
                var deviceVersion = await deviceClient.GetDeviceVersionAsync(deviceId).ConfigureAwait(true);

                // The timezone is sent only to devices that support time schedules and have not
                // yet received it, because time-window filters are evaluated on the device.
                if (await TimeScheduleServiceClient.IsDeviceSupportingTimeScheduleAsync(deviceId).ConfigureAwait(true)
                    && !await IsTimezoneSentToDeviceAsync(deviceId).ConfigureAwait(true))
                {
                    // Sends the local timezone id of the machine running this code; if this fails,
                    // success becomes false and the rule send below is skipped.
                    success = await deviceClient.SetTimezoneAsync(deviceVersion.FirmwareAppApiVersion, deviceId, TimeZoneInfo.Local.Id)
                        .ConfigureAwait(true);
                }

                // Rules are pushed only when the firmware API version requires the encrypted sync
                // command, and only if the timezone step did not fail.
                if (deviceVersion.FirmwareAppApiVersion
                        .RequiresEncryptedDeviceRulesSyncCommand() &&
                    success)
                {
                    success = await SendDeviceRulesEncryptedAsync(ruleSetDto, deviceId, deviceVersion)
                        .ConfigureAwait(true);
                }

                if (success)
                {
                    await SetSynchronizationStateAsync(deviceId, SynchronizationStateEnum.Synchronized)
                        .ConfigureAwait(true);
                }
                else
                {
                    await SetSynchronizationStateAsync(deviceId, SynchronizationStateEnum.NotSynchronized)
                        .ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"DeviceRulesServiceClientBionyxMode.UpdateDeviceRulesSharedDocumentByDeviceIdAsync: " +
                                                $"Error updating device rules for device [{deviceId}]");
                await SetSynchronizationStateAsync(deviceId, SynchronizationStateEnum.NotSynchronized)
                    .ConfigureAwait(true);
                throw;
            }
        }

        /// <summary>
        /// Chooses the transport by firmware API version. Api8 and above receive the RuleSetDto
        /// directly through the encrypted-commands client together with a fresh GUID string. Older
        /// versions receive the rule set converted to shared-document content over a channel client
        /// created for that version and device. Returns the transport's success flag.
        /// </summary>
        private async Task<bool> SendDeviceRulesEncryptedAsync(RuleSetDto ruleSetDto, string deviceId, DeviceVersionDTO deviceVersion)
        {
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug($"[RuleSet] Sending device rules to device [{deviceId}]");
            }

            if ((FirmwareAppApiVersion)deviceVersion.FirmwareAppApiVersion >= FirmwareAppApiVersion.Api8)
            {
                return await encryptedCommandsProvider.ServiceClient.SetRuleLogicAsync(deviceVersion.FirmwareAppApiVersion, 
                    deviceId, ruleSetDto, Guid.NewGuid().ToString(), null).ConfigureAwait(true);
            }
            else
            {
                var document = ConvertRuleSetToDeviceRulesSharedDocumentContent(ruleSetDto);

                var sharedDocumentChannelClientV1 =
                    await sharedDocumentChannelClient
                        .GetClientAsync(deviceVersion.FirmwareAppApiVersion, deviceId).ConfigureAwait(true);

                return await sharedDocumentChannelClientV1.SetDeviceRulesAsync(document)
                    .ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The order of steps matters: the ordinary rules are all registered first, and only then
        /// are the notification outputs added as mandatory items and to the default rule. The
        /// notification outputs are computed once and reused for both calls.
        /// </summary>
        private async Task<RuleSetDto> CreateDeviceRulesAsync(string deviceId)
        {
            using var debugMonitor = DebugMonitor.ForThisMethod();
            var ruleSetBuilder = new RuleSetBuilder();

            await AddRelaysAsync(ruleSetBuilder, deviceId).ConfigureAwait(false);
            await AddFunctionWebhooksAsync(ruleSetBuilder, deviceId).ConfigureAwait(false);
            await AddDigitalInputsAsync(ruleSetBuilder, deviceId).ConfigureAwait(false);
            await AddUnassignedAsync(ruleSetBuilder).ConfigureAwait(false);
            var notificationApiOutputs = await CreateNotificationApiOutputsAsync(deviceId).ConfigureAwait(false);
            await AddNotificationApiOutputsToAllRulesAsync(ruleSetBuilder, notificationApiOutputs).ConfigureAwait(false);
            await AddDefaultRuleAsync(ruleSetBuilder, notificationApiOutputs).ConfigureAwait(false);

            return ruleSetBuilder.Build();
        }

        /// <summary>
        /// Adds one rule per pair of webhook and assigned access property, each with the same
        /// ApiCallOutput. Webhooks with no non-null access property id are skipped. The access
        /// property details are fetched in a single call for the union of all ids, and that set
        /// removes duplicate ids.
        /// </summary>
        private async Task AddFunctionWebhooksAsync(RuleSetBuilder ruleSetBuilder, string deviceId)
        {
            var encryptedFunctionWebhookDtos = await functionWebhookServiceClient.GetEncryptedFunctionWebhooksForDeviceAsync(deviceId)
                .ConfigureAwait(false);

            var accessPropertyIds = encryptedFunctionWebhookDtos
                .SelectMany(x => x.AccessPropertyIds?.Where(y => y.HasValue).Select(y => y!.Value) ?? Enumerable.Empty<Guid>()).ToHashSet();
            var accesssPropertyDetails =
                await accessPropertyServiceClient.GetAccessPropertyDetailsAsync(dataAccess, accessPropertyIds).ConfigureAwait(false);

            foreach (var encryptedFunctionWebhookDto in encryptedFunctionWebhookDtos.Where(x =>
                         x.AccessPropertyIds?.Exists(y => y != null) ?? false))
            {
                // Decryption fetches the system's third-party key on every call, so the key is
                // requested once for each webhook. The non-null assertion on the system id throws
                // if no system is selected.
                var functionWebhookDefinitionDto = await DecryptFunctionWebhookDefinitionAsync(
                    appStateService.GetCurrentSystemId()!.Value,
                    encryptedFunctionWebhookDto).ConfigureAwait(false);

                // A pinned certificate thumbprint is attached only when the security level is
                // Paranoid; at all other levels it is null.
                var pinnedCertificateThumbprint = functionWebhookDefinitionDto.SecurityLevel ==
                                                  CallSecurityLevel.Paranoid
                    ? functionWebhookDefinitionDto.GetPinnedCertificateThumbprint()
                    : null;

                var apiCallOutput = new ApiCallOutput(functionWebhookDefinitionDto.Method,
                    functionWebhookDefinitionDto.Url,
                    functionWebhookDefinitionDto.Body,
                    functionWebhookDefinitionDto.SecurityLevel,
                    pinnedCertificateThumbprint,
                    functionWebhookDefinitionDto.Timeout,
                    functionWebhookDefinitionDto.AdditionalHttpHeaders,
                    functionWebhookDefinitionDto.Authentication,
                    encryptedFunctionWebhookDto.FunctionName);

                // Only the non-null ids are used, matching the set passed to
                // GetAccessPropertyDetailsAsync above, so every id looked up here was part of that
                // request.
                var accessPropertyIdsOfFunctionWebhook = encryptedFunctionWebhookDto.AccessPropertyIds!
                    .Where(x => x.HasValue).Select(x => x!.Value);

                foreach (var accessPropertyIdOfFunctionWebhook in accessPropertyIdsOfFunctionWebhook)
                {
                    var accessPropertyDetailsDto = accesssPropertyDetails[accessPropertyIdOfFunctionWebhook];

                    // An empty string stands in when the user id yields no hash.
                    var accessPropertyMatchInput = new AccessPropertyMatchInput(accessPropertyIdOfFunctionWebhook,
                        accessPropertyDetailsDto.UserName, accessPropertyDetailsDto.FingerIdentifier,
                        accessPropertyDetailsDto.UserId.GetUserIdHash() ?? "");

                    // The time-window filter is rebuilt for each access property, which issues
                    // fresh time-schedule queries every time.
                    var filter = await CreateFilterForRelayOperationsAndHooksAsync(accessPropertyDetailsDto.UserId, 
                        deviceId).ConfigureAwait(false);

                    ruleSetBuilder.AddRule(accessPropertyMatchInput, filter, apiCallOutput);
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the notification API is disabled for the system or the device
        /// firmware does not support it. In that case the mandatory items and default rule later
        /// receive no notification outputs.
        /// </summary>
        private async Task<IEnumerable<NotificationApiOutput>> CreateNotificationApiOutputsAsync(string deviceId)
        {
            IList<NotificationApiOutput> notificationApiOutputs = new List<NotificationApiOutput>();

            var settings = await SystemClient.GetNotificationApiStatusAsync(
                appStateService.GetCurrentSystemId().GetValueOrDefault()).ConfigureAwait(true);

            if (!settings.IsEnabled)
            {
                return notificationApiOutputs;
            }

            var deviceVersion = await deviceClient.GetDeviceVersionAsync(
                deviceId).ConfigureAwait(true);

            if (!deviceVersion.FirmwareAppApiVersion.SupportsNotificationApi())
            {
                return notificationApiOutputs;
            }

            // Notification hooks are fetched without a device id, so the same hooks become outputs
            // for every device that passes the two checks above.
            var encryptedNotificationHookDtos = await notificationHookServiceClient.GetEncryptedNotificationHooksAsync()
                .ConfigureAwait(false);

            foreach (var encryptedNotificationHookDto in encryptedNotificationHookDtos)
            {
                var notificationHookDefinitionDto = await DecryptNotificationHookDefinitionAsync(
                    appStateService.GetCurrentSystemId()!.Value,
                    encryptedNotificationHookDto).ConfigureAwait(false);

                // As with webhooks, the certificate thumbprint is included only at the Paranoid
                // security level.
                var pinnedCertificateThumbprint = notificationHookDefinitionDto.SecurityLevel ==
                                                  CallSecurityLevel.Paranoid
                    ? notificationHookDefinitionDto.GetPinnedCertificateThumbprint()
                    : null;

                notificationApiOutputs.Add(new NotificationApiOutput(notificationHookDefinitionDto.Url,
                    notificationHookDefinitionDto.SecurityLevel,
                    pinnedCertificateThumbprint,
                    notificationHookDefinitionDto.Timeout,
                    notificationHookDefinitionDto.AdditionalHttpHeaders,
                    notificationHookDefinitionDto.Authentication,
                    encryptedNotificationHookDto.Name,
                    notificationHookDefinitionDto.EndPoints));
            }

            return notificationApiOutputs;
        }

        /// <summary>
        /// Fetches the third-party key of the given system and hands it, with the encrypted DTO, to
        /// the webhook client for decryption. The key is not cached here.
        /// </summary>
        private async Task<FunctionWebhookDefinitionDTO> DecryptFunctionWebhookDefinitionAsync(Guid systemId, 
            EncryptedFunctionWebhookDTO encryptedFunctionWebhookDto)
        {
            var thirdPartyKey =
                await systemServiceClient.GetThirdPartyKeyAsync(systemId).ConfigureAwait(false);

            var functionWebhookDefinitionDto =
                await functionWebhookServiceClient.DecryptFunctionWebhookDefinitionAsync(
                    encryptedFunctionWebhookDto, thirdPartyKey!).ConfigureAwait(false);

            return functionWebhookDefinitionDto;
        }

        /// <summary>
        /// Same two-step key fetch and decryption as for webhooks, applied to a notification hook.
        /// </summary>
        private async Task<NotificationHookDefinitionDto> DecryptNotificationHookDefinitionAsync(
            Guid systemId, EncryptedNotificationHookDto encryptedNotificationHookDto)
        {
            var thirdPartyKey =
                await systemServiceClient.GetThirdPartyKeyAsync(systemId).ConfigureAwait(false);

            var notificationHookDefinitionDto =
                await notificationHookServiceClient.DecryptNotificationHookDefinitionAsync(
                    encryptedNotificationHookDto, thirdPartyKey!).ConfigureAwait(false);

            return notificationHookDefinitionDto;
        }

        /// <summary>
        /// Adds one relay rule for each device rule whose FunctionId matches a function of this
        /// device. The system-wide device rules come from the cache. Each rule matches an access
        /// property, carries that user's time-window filter and outputs the relay action. When the
        /// rule returned by GetAlexaDeviceRuleAsync is present, the rule also gets an
        /// AlexaRoutineNotificationOutput.
        /// </summary>
        private async Task AddRelaysAsync(RuleSetBuilder ruleSetBuilder, string deviceId)
        {
            var functionOverViews = await functionServiceClient.GetFunctionsForDeviceAsync(deviceId).ConfigureAwait(false);
            // Fetches the system-wide list (cached) rather than per-device rules; the function id
            // filter below restricts it to this device.
            var deviceRules = await GetDeviceRuleForSystemAsync().ConfigureAwait(false);
            var deviceRulesForSystem = deviceRules.ToList();
            var alexaDeviceRule = await GetAlexaDeviceRuleAsync(deviceId).ConfigureAwait(false);

            foreach (var functionOverview in functionOverViews)
            {
                // One extra details request per function, made even when no device rule refers to
                // that function.
                var functionOperationName = await GetFunctionOperationNameAsync(functionOverview.Id).ConfigureAwait(false);

                var filtered = deviceRulesForSystem.Where(x => x.FunctionId == functionOverview.Id).ToList();
                foreach (var deviceRule in filtered)
                {
                    var input = new List<IRuleSetInput>
                    {
                        new AccessPropertyMatchInput(deviceRule.AccessPropertyId, deviceRule.UserName,
                            deviceRule.FingerIdentifier, deviceRule.UserId.GetUserIdHash() ?? "")
                    };

                    var filter = await CreateFilterForRelayOperationsAndHooksAsync(deviceRule.UserId, 
                        deviceId).ConfigureAwait(false);

                    // The action id combines the relay number and relay operation, so different
                    // operations on the same relay get distinct actions.
                    var actionId = (ushort)DeviceRulesServiceClient.GenerateActionId(deviceRule.RelayNumber, 
                        deviceRule.RelayOperation);
                    // The output label joins the function name and the operation name with the
                    // literal "<op>": a function named "Door" whose operation name is "Open" gives
                    // "Door<op>Open".
                    var output = new List<IRuleSetOutput>
                    {
                        new RelayOutput(
                            actionId,
                            functionOverview.Name + "<op>" + functionOperationName)
                    };

                    if (alexaDeviceRule != null)
                    {
                        // The endpoint id is built from the device id and relay number, so each
                        // relay on the device has its own endpoint.
                        var endpointId =
                            AlexaHelper.CreateEndpointId(deviceId, deviceRule.RelayNumber);
                        output.Add(new AlexaRoutineNotificationOutput(endpointId,
                            alexaDeviceRule.CredentialHash, functionOverview.Name));
                    }

                    ruleSetBuilder.AddRule(input, filter, output);
                }
            }
        }

        /// <summary>
        /// Adds one rule for each function whose relay operation is not None. The rule fires on a
        /// positive edge of the digital input derived from the function's relay number and drives
        /// the same relay action and label format as AddRelaysAsync. These rules carry no filters,
        /// so no time window restricts them.
        /// </summary>
        private async Task AddDigitalInputsAsync(RuleSetBuilder ruleSetBuilder, string deviceId)
        {
            var functionOverViews = await functionServiceClient.GetFunctionsForDeviceAsync(deviceId).ConfigureAwait(false);

            foreach (var functionOverview in functionOverViews)
            {
                // The function list is fetched again here rather than shared with AddRelaysAsync,
                // and the details are then requested per function.
                var functionDto = await functionServiceClient.GetFunctionDetailsAsync(functionOverview.Id)
                    .ConfigureAwait(true);
                if (functionDto.RelayOperation != RelayOperationEnum.None)
                {
                    var input = new List<IRuleSetInput>
                    {
                        new DigitalInput(DeviceRulesServiceClient.GetDigitalInputNumber(functionDto.RelayNumber),
                            RuleSetTriggerTypes.PosEdge.ToLower(), Translations.DigitalInput)
                    };

                    var actionId = (ushort)DeviceRulesServiceClient.GenerateActionId(functionDto.RelayNumber,
                        functionDto.RelayOperation);
                    var functionOperationName =
                        AccessLogHelper.GetFunctionOperationName(functionDto.Type, functionDto.RelayOperation);
                    var output = new List<IRuleSetOutput>
                    {
                        new RelayOutput( actionId,
                            functionOverview.Name + "<op>" + functionOperationName)
                    };

                    ruleSetBuilder.AddRule(input, Array.Empty<IRuleSetFilter>(), output);
                }
            }
        }

        /// <summary>
        /// Adds one rule per unassigned access property, with an InputDisabledFilter and no
        /// outputs. The same filter instance is shared by all of these rules.
        /// </summary>
        private async Task AddUnassignedAsync(RuleSetBuilder ruleSetBuilder)
        {
            var inputDisabledFilter = new InputDisabledFilter();
            var unassignedAccessProperties =
                await GetUnassignedAccessPropertiesForSystemAsync().ConfigureAwait(false);

            foreach (var unassignedAccessProperty in unassignedAccessProperties)
            {
                ruleSetBuilder.AddRule(new AccessPropertyMatchInput(unassignedAccessProperty.AccessPropertyId, 
                    unassignedAccessProperty.UserName, unassignedAccessProperty.FingerIdentifier, 
                    unassignedAccessProperty.UserId.GetUserIdHash() ?? ""),
                inputDisabledFilter);
            }
        }

        /// <summary>
        /// Adds mandatory items with no inputs or filters, passing the same notification outputs as
        /// both output arguments. When the list is empty, no outputs are added.
        /// </summary>
        private Task AddNotificationApiOutputsToAllRulesAsync(RuleSetBuilder ruleSetBuilder,
            IEnumerable<NotificationApiOutput> notificationApiOutputs)
        {
            ruleSetBuilder.AddMandatoryRuleItems(Array.Empty<IRuleSetInput>(), 
                Array.Empty<IRuleSetFilter>(), notificationApiOutputs,
                notificationApiOutputs);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The default rule receives the same notification outputs for all three of its arguments.
        /// </summary>
        private Task AddDefaultRuleAsync(RuleSetBuilder ruleSetBuilder, 
            IEnumerable<NotificationApiOutput> notificationApiOutputs)
        {
            ruleSetBuilder.AddDefaultRule(notificationApiOutputs, notificationApiOutputs, 
                notificationApiOutputs);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns all device rules of the current system through the cache, keyed by the request
        /// URL; the backend is called through the cache's factory delegate.
        /// </summary>
        public async Task<IEnumerable<DeviceRuleDTO>> GetDeviceRuleForSystemAsync()
        {
            var url = GetDeviceRuleForSystemUrl();
            var deviceRules = await cachingService.GetAndUpdateAsync(url, () => dataAccess.GetAsync<IEnumerable<DeviceRuleDTO>>(url))
                .ConfigureAwait(true);
            return deviceRules;
        }

        private string GetDeviceRuleForSystemUrl()
        {
            var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}";
            return url;
        }

        /// <summary>
        /// Returns null without a request when the firmware does not support lock-status reports;
        /// otherwise it reads the rule for this device directly, without the cache.
        /// </summary>
        private async Task<AlexaDeviceRuleDTO?> GetAlexaDeviceRuleAsync(string deviceId)
        {
            var deviceVersion = await deviceClient.GetDeviceVersionAsync(deviceId).ConfigureAwait(true);
            if (!deviceVersion.FirmwareAppApiVersion.SupportsAlexaLockStatusReport())
            {
                return null;
            }

            var url = GetAlexaDeviceRuleUrl(deviceId);
            var deviceRule = await dataAccess.GetAsync<AlexaDeviceRuleDTO>(url).ConfigureAwait(true);
            return deviceRule;
        }

        private string GetAlexaDeviceRuleUrl(string deviceId)
        {
            var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/alexa";
            return url;
        }

        /// <summary>
        /// Cached like GetDeviceRuleForSystemAsync and invalidated alongside it; the result uses
        /// the DeviceRuleDTO shape, of which only the access property and user fields are read.
        /// </summary>
        private async Task<IEnumerable<DeviceRuleDTO>> GetUnassignedAccessPropertiesForSystemAsync()
        {
            var url = GetUnassignedAccessPropertiesForSystemUrl();

            var deviceRules = await cachingService.GetAndUpdateAsync(url, () => dataAccess.GetAsync<IEnumerable<DeviceRuleDTO>>(url))
                .ConfigureAwait(true);
            return deviceRules;
        }

        private string GetUnassignedAccessPropertiesForSystemUrl()
        {
            var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/unassigned";
            return url;
        }

        /// <summary>
        /// Removes only the keys of the currently selected system, because both URLs are built from
        /// the current system id.
        /// </summary>
        private void InvalidateDeviceRuleCache()
        {
            cachingService.Remove(GetUnassignedAccessPropertiesForSystemUrl());
            cachingService.Remove(GetDeviceRuleForSystemUrl());
        }

        /// <summary>
        /// Wraps the single device id in a list because the backend call takes a batch of device
        /// ids.
        /// </summary>
        private async Task SetSynchronizationStateAsync(string deviceId,
            SynchronizationStateEnum synchronizationState)
        {
            await deviceClient.CreateOrUpdateDeviceSynchronizationStateAsync(
                new CreateOrUpdateDeviceSynchronizationStateDTO
                {
                    DeviceIds = new List<string> { deviceId },
                    DeviceRuleSynchronizationState = synchronizationState
                }).ConfigureAwait(true);
        }

        /// <summary>
        /// Derives the display name of the operation from the function's type and relay operation,
        /// the same way AddDigitalInputsAsync does inline.
        /// </summary>
        internal async Task<string> GetFunctionOperationNameAsync(int functionId)
        {
            var functionDetailsDto =
                await functionServiceClient.GetFunctionDetailsAsync(functionId).ConfigureAwait(true);

            var functionOperationName =
                AccessLogHelper.GetFunctionOperationName(functionDetailsDto.Type,
                    functionDetailsDto.RelayOperation);

            return functionOperationName;
        }

        /// <summary>
        /// Converts between the two types by a JSON round trip, so it depends on the
        /// shared-document content using property names compatible with the RuleSetDto
        /// serialization.
        /// </summary>
        private static DeviceRulesSharedDocumentContent ConvertRuleSetToDeviceRulesSharedDocumentContent(
            RuleSetDto ruleSetDto)
        {
            return  
                JsonConvert.DeserializeObject<DeviceRulesSharedDocumentContent>(JsonConvert.SerializeObject(ruleSetDto));
        }

        /// <summary>
        /// Returns a list with either no filter or exactly one time-window filter, so callers can
        /// always pass a non-null sequence to AddRule.
        /// </summary>
        private async Task<IEnumerable<IRuleSetFilter>> CreateFilterForRelayOperationsAndHooksAsync(Guid userId, 
            string deviceId)
        {
            var timeWindowFilterItems = await AddTimeWindowFilterAsync(userId, deviceId).ConfigureAwait(false);
            IList<IRuleSetFilter> filter = new List<IRuleSetFilter>();
            if (timeWindowFilterItems != null)
            {
                filter.Add(timeWindowFilterItems);
            }

            return filter;
        }

        /// <summary>
        /// Returns null, meaning no restriction, when the device does not support time schedules,
        /// when the user has no assigned time schedule, or when no time windows exist. Otherwise
        /// every returned time window becomes an item of a single filter, and the HashSet drops
        /// equal items.
        /// </summary>
        private async Task<IRuleSetFilter?> AddTimeWindowFilterAsync(Guid userId, string deviceId)
        {
            var deviceSupportsTimeSchedule =
                await TimeScheduleServiceClient.IsDeviceSupportingTimeScheduleAsync(deviceId).ConfigureAwait(false);
            if (!deviceSupportsTimeSchedule)
            {
                return null;
            }

            var timeScheduleUserAssignments = await TimeScheduleServiceClient
                .GetTimeScheduleAssignmentsAsync(false).ConfigureAwait(false);
            if (!timeScheduleUserAssignments.Any(x=> x.UserId == userId && x.IsTimeScheduleAssigned))
            {
                return null;
            }
            
            var timeWindows = await TimeScheduleServiceClient.GetTimeWindowsAsync(false).ConfigureAwait(false);

            if (!timeWindows.Any())
            {
                return null;
            }

            ISet<TimeWindowFilterItem> filterItems = new HashSet<TimeWindowFilterItem>();

            foreach (var timeWindowDto in timeWindows)
            {
                filterItems.Add(timeWindowDto.ToFilterItem());
            }

            return new TimeWindowFilter(filterItems);
        }
    }
}
