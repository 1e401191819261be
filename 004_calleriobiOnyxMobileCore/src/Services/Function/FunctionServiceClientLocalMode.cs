/*
 * Serves functions in local mode, where functions live in a locally stored model handled by a
 * state synchronizer and relays are switched over the current device connection's JSON-RPC client.
 * Writes load the model with LoadAsync(false), change it and save it with SaveAsync, while reads
 * use LoadFromCacheAsync. Overviews mark every function as online and attribute it to the serial
 * number of the current connection. Cloud-only operations return empty results, do nothing, or
 * throw NotSupportedException. DetectAndPrepareNewRelayFunctionsAsync adds placeholder functions
 * for relays the controller reports beyond those stored for the device. An extension class looks
 * up third-party clients and their logos through any function service client.
 */
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Shared.Models;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Function
{
    public class FunctionServiceClientLocalMode : IFunctionServiceClient
    {
        #region Properties

        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        private readonly IAppStateService appStateService;

        /// <summary>
        /// Read from the provider on every access, so whichever synchronizer the provider currently
        /// holds is used.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;

        #endregion

        #region Constructor

        public FunctionServiceClientLocalMode(
            IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider,
            IAppStateService appStateService)
        {
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        #endregion

        #region Public methods

        public async Task<IEnumerable<FunctionOverviewDTO>> CreateFunctionsAsync(IEnumerable<FunctionCreationDTO> functions)
        {
            var localModeModel = await StateSynchronizer.LoadAsync(false).ConfigureAwait(true);
            return await CreateFunctionsAsync(localModeModel, functions).ConfigureAwait(true);
        }

        /// <summary>
        /// Works on a model the caller has already loaded, so changes the caller made to it, such
        /// as a new relay count, are saved together with the new functions.
        /// </summary>
        private async Task<IEnumerable<FunctionOverviewDTO>> CreateFunctionsAsync(
            LocalModeSystem localModeModel,
            IEnumerable<FunctionCreationDTO> functions)
        {
            // A model without a function set gets an empty one before anything is added.
            if (localModeModel.Functions == null)
                localModeModel.Functions = new HashSet<LocalMode.DataModel.Function>();

            // The input is materialised once because it is read twice: in the loop and again to
            // find the device id.
            var functionsList = functions.ToList();
            foreach (var f in functionsList)
            {
                // The id is requested inside the loop, after earlier functions were added, so each
                // new function gets the id NextId returns for the set as it then stands.
                var functionId = localModeModel.Functions.NextId();
                localModeModel.Functions.Add(new LocalMode.DataModel.Function(functionId)
                {
                    Name = f.Name,
                    Duration = (int)f.RelayDuration,
                    RelayOperation = f.RelayOperation,
                    RelayId = f.RelayId,
                    FunctionType = f.FunctionType
                });

                // Every user with the Owner role is given the new function through their Owner
                // access property; each such user must have exactly one, since SingleOrDefault
                // throws on two and a missing one leaves null to be dereferenced.
                foreach (var user in localModeModel.Users!.Where(u => u.Role == UserRole.Owner))
                {
                    localModeModel.AccessProperties!.SingleOrDefault(ap => ap.UserId == user.Id && ap.Type == AccessPropertyTypeEnum.Owner).AssignedFunctions.Add(functionId);
                }
            }

            // The model is saved once, after all functions are added.
            await StateSynchronizer.SaveAsync(localModeModel).ConfigureAwait(true);
            // Single requires every created function to share one device id; an empty input or
            // mixed ids throw InvalidOperationException.
            return await GetFunctionsForDeviceAsync(functionsList.Select(x => x.DeviceId).Distinct().Single()).ConfigureAwait(true);
        }


        public async Task<bool> ExecuteFunctionAsync(FunctionDetailsShortDTO functionDetails)
        {
            var jsonRpcChannelClient = appStateService.CurrentDeviceConnection.JsonRpcClient;
            // The action id is derived from the relay number and the requested operation.
            var actionId = RelayOperationHelper.GetActionId(functionDetails.RelayNumber, functionDetails.RelayOperation);
            // When no access token is stored, null is passed as the token.
            var actionResult = await jsonRpcChannelClient.ExecuteActionAsync(actionId, StateSynchronizer.AccessToken?.Value).ConfigureAwait(false);

            // A missing result counts as failure.
            return actionResult?.IsSuccessful ?? false;
        }

        public async Task<FunctionNameExistsResponseDTO> FunctionNameExistsAsync(string functionName, FunctionTypeEnum functionType)
        {
            var names = await GetFunctionNamesForSystemAsync().ConfigureAwait(true);
            // Matching is exact and case-sensitive, using the default string comparison of
            // List.Contains.
            return new FunctionNameExistsResponseDTO() { Exists = names.ToList().Contains(functionName) };
        }

        public async Task<FunctionDetailsShortDTO> GetFunctionDetailsAsync(int functionId)
        {
            var localModeModel = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
            var function = localModeModel.Functions.Find(functionId);

            return new FunctionDetailsShortDTO()
            {
                Id = function.Id,
                Name = function.Name,
                RelayNumber = function.RelayId,
                Type = function.FunctionType,
                RelayOperation = function.RelayOperation
            };
        }

        /// <summary>
        /// Returns every function name, including placeholders with no relay operation.
        /// </summary>
        public async Task<IEnumerable<string>> GetFunctionNamesForSystemAsync()
        {
            var localModeModel = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);

            if (localModeModel.Functions != null && localModeModel.Functions.Count > 0)
            {
                return localModeModel.Functions.Select(f => f.Name);
            }

            return Enumerable.Empty<string>();
        }

        public Task<bool?> IsDeviceCurrentlyAllowedToTriggerFunctionAsync(string deviceId)
        {
            // Local mode always allows the connected device to trigger functions.
            return Task.FromResult<bool?>(true);
        }

        public async Task<IEnumerable<FunctionOverviewDTO>> GetFunctionOverviewForCurrentSystemAsync(bool refresh = false)
        {
            var localModeModel = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
            if (localModeModel.Functions == null)
                return Enumerable.Empty<FunctionOverviewDTO>();

            // Placeholders with RelayOperation None are left out. The query is deferred, so the
            // serial number is read when the caller enumerates it.
            var functions = localModeModel.Functions
                .Where(f => f.RelayOperation != RelayOperationEnum.None)
                .Select(f =>
                {
                    return new FunctionOverviewDTO()
                    {
                        Id = f.Id,
                        RelayId = f.RelayId,
                        Name = f.Name,
                        Type = f.FunctionType,
                        Operation = f.RelayOperation,
                        Duration = f.Duration,
                        OnlineStatus = DeviceOnlineStatus.Online,
                        DeviceId = appStateService.CurrentDeviceConnection.SerialNumber,
                    };
                });

            return functions;
        }

        /// <summary>
        /// deviceId is not used for filtering: all functions in the model are returned,
        /// placeholders included.
        /// </summary>
        /// <summary>
        /// Local mode has a single access point, so every function shown in the overview is listed
        /// with it (or with none while no access point exists).
        /// </summary>
        public async Task<IEnumerable<FunctionOverviewAccessPointDTO>> GetFunctionsWithAccessPointsForCurrentSystemAsync()
        {
            // Unlike the plain overview, ToList runs the query immediately, so the serial number
            // and access point are taken at call time.
            var localModeModel = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
            var accessPoint = localModeModel.AccessPoint;

            return localModeModel.Functions
                .Where(f => f.RelayOperation != RelayOperationEnum.None)
                .Select(f =>
                {
                    var function = new FunctionOverviewAccessPointDTO()
                    {
                        Id = f.Id,
                        RelayId = f.RelayId,
                        Name = f.Name,
                        Type = f.FunctionType,
                        Operation = f.RelayOperation,
                        Duration = f.Duration,
                        OnlineStatus = DeviceOnlineStatus.Online,
                        DeviceId = appStateService.CurrentDeviceConnection.SerialNumber,
                    };
                    if (accessPoint != null)
                    {
                        // The entry is built from the access point's id, name and type, with zeros
                        // and an AccessPointStatus of None filling the remaining arguments.
                        function.AccessPoints.Add(new AccessPointOverviewDTO(accessPoint.Id, accessPoint.Name, 0, 0, callerio.biOnyx.Shared.Models.IoT.Messages.Status.AccessPointStatus.None, accessPoint.AccessPointType));
                    }
                    return function;
                })
                .ToList();
        }

        /// <summary>
        /// Webhooks are called by the cloud backend, which local mode does not have.
        /// </summary>
        public Task<int?> ExecuteFunctionWebhookAsync(string deviceId, int? functionId, string functionName, FunctionWebhookDefinitionDTO functionWebhookDefinition)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The functions of the controller always belong to the single access point of local mode;
        /// there is no assignment to remove.
        /// </summary>
        public Task RemoveFunctionsForAccessPointsAsync(string deviceId, IEnumerable<int> accessPointIds)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The functions of the controller always belong to the single access point of local mode;
        /// there is no assignment to store.
        /// </summary>
        public Task AssignFunctionsOfControllerToAccessPointsAsync(string deviceId, IEnumerable<int> accessPointIds)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the function of the relay from the local model; the data access is not needed
        /// here. Null when no function uses the relay.
        /// </summary>
        public async Task<FunctionDetailsShortDTO> GetFunctionDetailsForRelayAsync(IDataAccess dataAccessGoodNature, string deviceId, int relayNumber)
        {
            var localModeModel = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
            // If several functions use the same relay, the first one found in the set is returned.
            var function = localModeModel.Functions.FirstOrDefault(f => f.RelayId == relayNumber);
            if (function == null)
            {
                return null;
            }

            return new FunctionDetailsShortDTO()
            {
                Id = function.Id,
                Name = function.Name,
                RelayNumber = function.RelayId,
                Type = function.FunctionType,
                RelayOperation = function.RelayOperation,
                DeviceId = deviceId
            };
        }

        /// <summary>
        /// Third-party clients are registered with the cloud backend; local mode has none.
        /// </summary>
        public Task<IReadOnlyList<ThirdPartyClientDTO>> GetThirdPartyClientsAsync()
        {
            return Task.FromResult<IReadOnlyList<ThirdPartyClientDTO>>(Array.Empty<ThirdPartyClientDTO>());
        }

        /// <summary>
        /// Placeholders are included here, unlike the overview. The Select is deferred until the
        /// caller enumerates it.
        /// </summary>
        public async Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForDeviceAsync(string deviceId)
        {
            var localModeModel = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
            var functions = localModeModel.Functions!
                .Select(f =>
                {
                    return new FunctionOverviewDTO()
                    {
                        Id = f.Id,
                        RelayId = f.RelayId,
                        Name = f.Name,
                        Type = f.FunctionType,
                        Operation = f.RelayOperation,
                        Duration = f.Duration,
                        OnlineStatus = DeviceOnlineStatus.Online,
                        DeviceId = appStateService.CurrentDeviceConnection.SerialNumber,
                    };
                });

            return functions;
        }

        public void InvalidateCache()
        {
            //Not implemented
        }

        public void InvalidateFunctionDetailsCache(IEnumerable<int> functionIds)
        {
            //Not implemented
        }

        /// <summary>
        /// Replaces the stored function with the same id by removing it and adding a new object
        /// built from the DTO; an id not found is simply added. Nothing is changed or saved when
        /// the model has no functions.
        /// </summary>
        public async Task UpdateFunctionAsync(FunctionOverviewAccessPointDTO function, string deviceId = null)
        {
            var localModeModel = await StateSynchronizer.LoadAsync(false).ConfigureAwait(true);
            if (localModeModel.Functions != null && localModeModel.Functions.Count > 0)
            {
                var f = localModeModel.Functions.TryFind(function.Id);
                if (f != null)
                {
                    localModeModel.Functions.Remove(f);
                }

                localModeModel.Functions.Add(new LocalMode.DataModel.Function(function.Id)
                {
                    Name = function.Name,
                    Duration = function.Duration,
                    RelayOperation = function.Operation,
                    RelayId = function.RelayId,
                    FunctionType = function.Type
                });
                await StateSynchronizer.SaveAsync(localModeModel).ConfigureAwait(true);
            }
        }

        public async Task DetectAndPrepareNewRelayFunctionsAsync(string deviceId, int duration)
        {
            var jsonRpcChannelClient = appStateService.CurrentDeviceConnection.JsonRpcClient;
            // The token is loaded fresh before the device is asked for its relay count; a missing
            // token is passed on as null.
            var token = await this.StateSynchronizer.LoadAccessTokenAsync()
                .ConfigureAwait(true);
            var numOfRelays = await jsonRpcChannelClient.GetNumRelaisAsync(token?.Value).ConfigureAwait(true);
            var localModeModel = await StateSynchronizer.LoadAsync(false).ConfigureAwait(true);
            var localModeDevice = localModeModel.Devices.TryFind(deviceId);
            // Unknown devices and fingerprint devices get no relay functions.
            if (localModeDevice == null || callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsFingerprint(localModeDevice.DeviceType))
                return;

            // Example: 2 relays are stored and the device reports 4, so placeholders for relays 2
            // and 3 are created. A count equal to or lower than the stored one changes nothing.
            if (numOfRelays > localModeDevice.NumOfRelays)
            {
                var newFunctions = new List<FunctionCreationDTO>();
                for (var newRelay = localModeDevice.NumOfRelays; newRelay < numOfRelays; newRelay++)
                {
                    var functionType = FunctionTypeEnum.NoFunction;
                    // Placeholders carry RelayOperation None, so the overviews hide them until a
                    // real operation is set.
                    FunctionCreationDTO function = new FunctionCreationDTO()
                    {
                        DeviceId = deviceId,
                        Name = Translations.RelayNoFunction,
                        FunctionType = functionType,
                        RelayOperation = RelayOperationEnum.None,
                        RelayId = newRelay,
                        RelayDuration = duration
                    };

                    newFunctions.Add(function);
                }

                // The new relay count is set on the same loaded model, so CreateFunctionsAsync
                // saves it together with the placeholders.
                localModeDevice.NumOfRelays = numOfRelays;
                await CreateFunctionsAsync(localModeModel, newFunctions).ConfigureAwait(true);
            }
        }

        #endregion
    }

    /// <summary>
    /// Null-tolerant helpers that work on any IFunctionServiceClient, including a null receiver.
    /// </summary>
    public static class IFunctionServiceClientExtensionMethods
    {
        /// <summary>
        /// Returns the logo URL of a third party client.
        /// </summary>
        /// <remarks>
        /// If the client ID <see langword="null" /> or there is no matching third party client or the logo URL is <see langword="null" /> or empty the result is <see langword="null" />.
        /// </remarks>
        public static async Task<string?> GetLogoUriAsync(this IFunctionServiceClient? functionServiceClient, Guid? clientId)
        {
            if (functionServiceClient == null)
                return null;

            var client = await GetThirdPartyClientAsync(functionServiceClient, clientId).ConfigureAwait(false);
            if (client == null)
                return null;

            var logoUri = client.LogoUri;
            // A logo URI made only of whitespace is also treated as absent.
            return String.IsNullOrWhiteSpace(logoUri) ? null : logoUri;
        }

        /// <summary>
        /// Returns a third party client.
        /// </summary>
        public static async Task<ThirdPartyClientDTO?> GetThirdPartyClientAsync(this IFunctionServiceClient? functionServiceClient, Guid? clientId)
        {
            if (functionServiceClient == null)
                return null;

            // Without a client id no lookup is made and the client list is not fetched.
            if (clientId == null)
                return null;

            var allClients = await functionServiceClient.GetThirdPartyClientsAsync().ConfigureAwait(false);
            if (allClients == null)
                return null;

            // The first client with a matching id is returned; if none matches, the result is
            // null.
            return allClients.FirstOrDefault(x => x.ClientId == clientId);
        }
    }
}
