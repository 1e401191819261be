/*
 * Builds a device rule set from the locally cached system state and sends it to the currently
 * connected device over JSON-RPC. CreateDeviceRulesAsync loads the LocalModeSystem from the state
 * synchronizer and fills a RuleSetBuilder in three passes: finger access properties to relay
 * functions, one digital-input rule per relay function, and finger properties with no functions,
 * which get a disabled filter. Both public update methods end in the same send path, which uses
 * the synchronizer's access token.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AccessLog;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Shared;
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Debugging;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.RuleSets;
using callerio.biOnyx.Shared.Models.RuleSets.Filters;
using callerio.biOnyx.Shared.Models.RuleSets.Inputs;
using callerio.biOnyx.Shared.Models.RuleSets.Outputs;
using callerio.biOnyx.Shared.Models.RuleSets.Serialization;

namespace callerio.biOnyx.Mobile.Core.Services.DeviceRules
{
    using AccessProperty = callerio.biOnyx.Mobile.Core.LocalMode.DataModel.AccessProperty;
    using Function = callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Function;
    using User = callerio.biOnyx.Mobile.Core.LocalMode.DataModel.User;

    public class DeviceRulesServiceClientLocalMode : IDeviceRulesServiceClient
    {
        private readonly IAppStateService appStateService;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;

        /// <summary>
        /// Read through the provider on each access, so the synchronizer the provider currently
        /// holds is always the one used.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;

        public DeviceRulesServiceClientLocalMode(
            IAppStateService appStateService,
            IServiceClientProvider<IStateSynchronizer>
                stateSynchronizerProvider)
        {
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.stateSynchronizerProvider = stateSynchronizerProvider ??
                                             throw new ArgumentNullException(nameof(stateSynchronizerProvider));
        }

        public Task UpdateDeviceRulesSharedDocumentByDeviceIdAsync(string deviceId)
        {
            // Forwards to the current-system update; the rules are built from the local cache and
            // go to the current device connection.
            return UpdateDeviceRulesSharedDocumentForCurrentSystemAsync();
        }

        public async Task UpdateDeviceRulesSharedDocumentForCurrentSystemAsync()
        {
            // The rule set is fully built before anything is sent, and every push gets a fresh
            // GUID as its request id.
            RuleSetDto ruleSetDto = await CreateDeviceRulesAsync().ConfigureAwait(false);
            var requestId = Guid.NewGuid().ToString();
            await appStateService.CurrentDeviceConnection.JsonRpcClient.SetRuleLogicAsync(ruleSetDto,
                requestId,
                null,
                authToken: StateSynchronizer.GetAccessToken().Value).ConfigureAwait(false);
        }

        private async Task<RuleSetDto> CreateDeviceRulesAsync()
        {
            // The debug scope spans both the cache load and the build, and is disposed even if
            // either throws.
            using (DebugMonitor.ForThisMethod("CreateDeviceRulesAsync"))
            {
                LocalModeSystem localModeSystem = await StateSynchronizer.LoadFromCacheAsync()
                    .ConfigureAwait(false);
                var ruleSetBuilder = new RuleSetBuilder();

                AddRelays(ruleSetBuilder, localModeSystem);
                AddDigitalInputs(ruleSetBuilder, localModeSystem);
                AddUnassigned(ruleSetBuilder, localModeSystem);

                return ruleSetBuilder.Build(RuleSetBuilderOptions.LocalMode);
            }
        }

        private void AddRelays(RuleSetBuilder ruleSetBuilder, LocalModeSystem localModeSystem)
        {
            // Only finger-type access properties produce match rules here; other types are
            // skipped.
            IEnumerable<AccessProperty> accessPropertiesFilteredByType = localModeSystem.AccessProperties.Where(
                ap =>
                    ap.Type == AccessPropertyTypeEnum.Finger);

            foreach (AccessProperty accessProperty in accessPropertiesFilteredByType)
            {
                User user = localModeSystem.Users.Find(accessProperty.UserId);

                foreach (var functionId in accessProperty.AssignedFunctions)
                {
                    // A function is used only if it exists and its relay operation is not
                    // NoOperation, so functions with no relay action are skipped as well.
                    Function function = localModeSystem.Functions.FirstOrDefault(
                        f => f.RelayOperation != callerio.biOnyx.Shared.Models.DTO.Relay.RelayOperationEnum.NoOperation &&
                             f.Id == functionId);

                    if (function == null)
                    {
                        // ignore deleted functions
                        continue;
                    }

                    // Register locally
                    var input = new AccessPropertyMatchInput(
                        accessProperty.Id,
                        user.Name,
                        accessProperty.FingerId.GetValueOrDefault(),
                        userId: ComputeHash.GetUserIdHash(user.Id) ?? string.Empty);
                    // Built from the same relay id and operation as in AddDigitalInputs, so a
                    // finger match and a digital input on one function target the same action.
                    var action = DeviceRulesServiceClient.GenerateActionId(function.RelayId,
                        function.RelayOperation);

                    string operationName = AccessLogHelper.GetFunctionOperationName(
                        function.FunctionType,
                        function.RelayOperation);

                    // The label joins the function name and operation name with the "<op>" marker,
                    // e.g. a function "Gate" gives "Gate<op>" followed by the operation name.
                    var output = new RelayOutput(action, function.Name + "<op>" + operationName);
                    ruleSetBuilder.AddRule(input, Array.Empty<IRuleSetFilter>(), output);
                }
            }
        }

        private void AddDigitalInputs(RuleSetBuilder ruleSetBuilder, LocalModeSystem localModeSystem)
        {
            // Every function with a relay operation gets a digital-input rule, whether or not any
            // access property is assigned to it.
            IEnumerable<Function> functions = localModeSystem.Functions.Where(
                x => x.RelayOperation != callerio.biOnyx.Shared.Models.DTO.Relay.RelayOperationEnum.NoOperation);
            foreach (Function function in functions)
            {
                // The input number is derived from the relay id, and the rule fires on the
                // positive edge, given as lowercase "posedge".
                var input = new DigitalInput(
                    DeviceRulesServiceClient.GetDigitalInputNumber(function.RelayId),
                    "PosEdge".ToLower(CultureInfo.CurrentCulture),
                    Translations.DigitalInput);

                var action = DeviceRulesServiceClient.GenerateActionId(function.RelayId, function.RelayOperation);

                string operationName = AccessLogHelper.GetFunctionOperationName(
                    function.FunctionType,
                    function.RelayOperation);

                var output = new RelayOutput(action, function.Name + "<op>" + operationName);
                ruleSetBuilder.AddRule(input, Array.Empty<IRuleSetFilter>(), output);
            }
        }

        private void AddUnassigned(RuleSetBuilder ruleSetBuilder, LocalModeSystem localModeSystem)
        {
            // One filter instance is shared by every rule added in this pass.
            var disabledFilter = new InputDisabledFilter();

            // Finger properties with an empty function list; without this pass they would get no
            // rule at all, since AddRelays adds nothing for them.
            IEnumerable<AccessProperty> accessPropertiesFilteredByType = localModeSystem.AccessProperties.Where(
                x =>
                    x.Type == AccessPropertyTypeEnum.Finger &&
                    x.AssignedFunctions.Count == 0);

            foreach (AccessProperty accessProperty in accessPropertiesFilteredByType)
            {
                User user = localModeSystem.Users.Find(accessProperty.UserId);

                // Register locally
                var input = new AccessPropertyMatchInput(
                    accessProperty.Id,
                    user.Name,
                    accessProperty.FingerId.GetValueOrDefault(),
                    userId: ComputeHash.GetUserIdHash(user.Id) ?? string.Empty);
                // Added with the disabled filter and no output, so a match on this property
                // triggers no relay.
                ruleSetBuilder.AddRule(input, disabledFilter);
            }
        }
    }
}
