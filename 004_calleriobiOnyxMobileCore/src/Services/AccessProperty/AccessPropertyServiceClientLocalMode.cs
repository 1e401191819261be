/*
 * Serves access-property (credential) requests in local mode by reading and changing the
 * LocalModeSystem model held by the state synchronizer, with no backend call. Write methods load
 * the model with LoadAsync(reload: false), change AccessProperties in place and then call
 * SaveAsync. Read methods use LoadFromCacheAsync and map entries to DTOs. Deletions also send the
 * removed ids over the secondary device's JSON-RPC client, passing the synchronizer's access
 * token, or null when there is none. DeleteAllAccessPropertiesOfUserCoreAsync works on a model the
 * caller already loaded and leaves saving to that caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Shared.Models.DTO;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.IoT.Messages.Status;
using AccessPropertyTypeEnum = callerio.biOnyx.Shared.Models.DTO.AccessProperty.AccessPropertyTypeEnum;


namespace callerio.biOnyx.Mobile.Core.Services.AccessProperty
{
    public partial class AccessPropertyServiceClientLocalMode : IAccessPropertyServiceClient
    {
        /// <summary>
        /// Held as a provider so that StateSynchronizer reads ServiceClient again on every access,
        /// instead of fixing one instance at construction.
        /// </summary>
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        /// <summary>
        /// Supplies the current device connection, whose serial number and secondary-device
        /// JSON-RPC client are used below.
        /// </summary>
        private readonly IAppStateService appStateService;
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;

        /// <summary>
        /// Removes from the given model every access property owned by userId, and also any
        /// property whose UserId matches no entry in Users, then sends those ids to the secondary
        /// device. The model is not saved here. Example: properties p1 and p2 of the user, plus p3
        /// of a user missing from Users, are all deleted.
        /// </summary>
        public async Task DeleteAllAccessPropertiesOfUserCoreAsync(Guid userId, LocalModeSystem localModeModel)
        {
            // Ids are gathered first and removed afterwards, so the collection is never changed
            // while it is being walked; ToList also makes the loop iterate over a copy.
            var accessPropertiesIds = new List<Guid>();

            localModeModel.AccessProperties.ToList().ForEach((a) =>
            {
                if (a.UserId == userId || !localModeModel.Users.Any(u => u.Id == a.UserId))
                {
                    accessPropertiesIds.Add(a.Id);
                }
            });

            // With nothing to delete, the method returns before the RPC call, so no empty request
            // goes to the device.
            if (!accessPropertiesIds.Any())
            {
                return;
            }

            foreach (var apId in accessPropertiesIds)
            {
                // SingleOrDefault throws if two entries share the id; an id that is already gone
                // is skipped.
                var accessPropertyToBeDelete = localModeModel.AccessProperties.SingleOrDefault(a => a.Id == apId);

                if (accessPropertyToBeDelete != null)
                {
                    localModeModel.AccessProperties.Remove(accessPropertyToBeDelete);
                }
            }

            // The RPC receives the full id list, including the orphaned properties.
            await appStateService.CurrentDeviceConnection.SecondaryDeviceDeviceConnection.JsonRpcClient
                .DeleteAccessPropertiesAsync(accessPropertiesIds, StateSynchronizer.AccessToken?.Value).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces the function set of one credential: a PIN code with that id gets exactly
        /// assignments.FunctionIds; failing that, an enrolled card with that id does. Any other
        /// match leaves the model unchanged, but it is still saved. A null model from LoadAsync
        /// skips everything.
        /// </summary>
        public async Task AssignAccessPropertyToFunctionsAndAccessPointAsync(Guid accessPropertyId, FunctionApAccessPropertyAssignmentDto assignments)
        {
            var localModeModel = await StateSynchronizer.LoadAsync(reload: false).ConfigureAwait(true);

            if (localModeModel != null)
            {
                var apForAssignment = localModeModel.AccessProperties.Any(ap => ap.Id == accessPropertyId && ap.Type == AccessPropertyTypeEnum.PinCode);

                if (apForAssignment)
                {
                    var accessProperty = localModeModel.AccessProperties.First(ap => ap.Id == accessPropertyId && ap.Type == AccessPropertyTypeEnum.PinCode);

                    if (accessProperty != null)
                    {
                        // The list is cleared and refilled, so the result holds only the given
                        // ids; ToHashSet drops duplicates, so [3, 3, 5] becomes {3, 5}.
                        var functions = accessProperty.AssignedFunctions.ToList();
                        functions.Clear();
                        functions.AddRange(assignments.FunctionIds);
                        accessProperty.AssignedFunctions = functions.ToHashSet();
                    }
                }
                else
                {
                    // A card counts only when Enrolled is true; a null Enrolled is treated as
                    // false.
                    var apForAssignmentCard = localModeModel.AccessProperties.FirstOrDefault(ap => ap.Type == AccessPropertyTypeEnum.Card && ap.Enrolled.GetValueOrDefault() && ap.Id == accessPropertyId);

                    if (apForAssignmentCard != null)
                    {
                        apForAssignmentCard.AssignedFunctions = new HashSet<int>(assignments.FunctionIds);
                    }
                }

                await StateSynchronizer.SaveAsync(localModeModel).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Replaces the set of fingers assigned to the function: listed fingers get the function,
        /// all other fingers lose it. Other credential types keep their assignments.
        /// </summary>
        public async Task AssignAccessPropertiesAsync(FunctionAccessPropertiesAssignmentDTO assignments)
        {
            var localModeModel = await StateSynchronizer.LoadAsync(reload: false).ConfigureAwait(true);

            if (localModeModel != null)
            {
                // A null AccessPropertyIds means no finger is listed, so every finger loses the
                // function. Example: function 7 with ids {A} gives finger A function 7 and removes
                // 7 from finger B.
                foreach (var accessProperty in localModeModel.AccessProperties.Where(ap => ap.Type == AccessPropertyTypeEnum.Finger))
                {
                    if (assignments.AccessPropertyIds != null && assignments.AccessPropertyIds.Contains(accessProperty.Id))
                    {
                        accessProperty.AssignedFunctions.Add(assignments.FunctionId);
                    }
                    else
                    {
                        accessProperty.AssignedFunctions.Remove(assignments.FunctionId);
                    }
                }

                await StateSynchronizer.SaveAsync(localModeModel).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Both dependencies are required; passing null throws ArgumentNullException.
        /// </summary>
        public AccessPropertyServiceClientLocalMode(IServiceClientProvider<IStateSynchronizer> stateSynchronizer, IAppStateService appStateService)
        {
            stateSynchronizerProvider = stateSynchronizer ?? throw new ArgumentNullException(nameof(stateSynchronizer));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        /// <summary>
        /// Removes the property from the loaded model if it is present, tells the secondary device
        /// to delete it, then saves. The RPC is sent even when the id is not in the model. If the
        /// RPC throws, SaveAsync is not reached.
        /// </summary>
        public async Task DeleteAccessPropertyAsync(Guid accessPropertyId)
        {
            var localModeModel = await StateSynchronizer.LoadAsync(reload: false).ConfigureAwait(true);
            var accessPropertyToBeDelete = localModeModel.AccessProperties.FirstOrDefault(ap => ap.Id == accessPropertyId);

            if (accessPropertyToBeDelete != null)
            {
                localModeModel.AccessProperties.Remove(accessPropertyToBeDelete);
            }

            await appStateService.CurrentDeviceConnection.SecondaryDeviceDeviceConnection.JsonRpcClient
                .DeleteAccessPropertiesAsync(new[] {accessPropertyId}, StateSynchronizer.AccessToken?.Value).ConfigureAwait(false);
            await StateSynchronizer.SaveAsync(localModeModel).ConfigureAwait(true);
        }

        /// <summary>
        /// Loads the model, hands the deletion to the core method and saves afterwards, even when
        /// nothing matched.
        /// </summary>
        public async Task DeleteAllAccessPropertiesOfUserAsync(Guid userId)
        {
            var localModeModel = await StateSynchronizer.LoadAsync(reload: false).ConfigureAwait(true);

            await DeleteAllAccessPropertiesOfUserCoreAsync(userId, localModeModel).ConfigureAwait(true);
            await StateSynchronizer.SaveAsync(localModeModel).ConfigureAwait(true);
        }

        /// <summary>
        /// Returns an already completed task holding an empty sequence; no model is read.
        /// </summary>
        public Task<IEnumerable<FingerUserDTO>> GetEnrolledFingersForAllUsersAsync()
        {
            return Task.FromResult(Enumerable.Empty<FingerUserDTO>());
        }

        /// <summary>
        /// Reads the cached model and yields the user's enrolled fingers that have a known
        /// FingerId. A null cache gives an empty sequence.
        /// </summary>
        public async Task<IEnumerable<FingerDTO>> GetEnrolledFingersForUserAsync(Guid userId)
        {
            var localModeModel = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);

            if (localModeModel != null)
            {
                // The filter ensures that Enrolled and FingerId have values, so .Value cannot
                // throw and IsEnrolled is always true. The query is deferred: it runs against the
                // model only when the caller enumerates it.
                return localModeModel.AccessProperties.Where(ap => ap.Enrolled.GetValueOrDefault() && ap.FingerId != null && ap.FingerId != FingerIdentifier.Unknown && ap.UserId == userId).Select(ap => new FingerDTO()
                {
                    FingerId = ap.FingerId.Value,
                    AccessPropertyId = ap.Id,
                    IsEnrolled = ap.Enrolled.Value
                });
            }

            return Enumerable.Empty<FingerDTO>();
        }

        /// <summary>
        /// Lists the functions assigned to one access property, each paired with the model's single
        /// access point. A missing property, empty assignments or a null cache give an empty
        /// sequence.
        /// </summary>
        public async Task<IEnumerable<FunctionOverviewAccessPointDTO>> GetFunctionsForAccessPropertyAsync(Guid accessPropertyId, bool refresh = true)
        {
            var localModelSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);

            if (localModelSystem != null)
            {
                var accessPointList = new List<AccessPointOverviewDTO>();

                if (localModelSystem.AccessPoint != null)
                {
                    // Both numeric arguments are zero and the status is fixed at Online; no live
                    // status is read.
                    var accessPointOverview = new AccessPointOverviewDTO(

                        localModelSystem.AccessPoint.Id,
                        localModelSystem.AccessPoint.Name,
                        0,
                        0,
                        AccessPointStatus.Online,
                        type: localModelSystem.AccessPoint.AccessPointType);
                    // Every returned DTO shares this one list instance.
                    accessPointList.Add(accessPointOverview);
                }

                var accessProperty = localModelSystem.AccessProperties.FirstOrDefault(ap => ap.Id == accessPropertyId);

                if (accessProperty != null && accessProperty.AssignedFunctions.Any())
                {
                    // Functions whose RelayOperation is None are left out even when assigned.
                    // DeviceId is read from the current connection when the result is enumerated,
                    // not when the method returns.
                    return localModelSystem.Functions.Where(f => f.RelayOperation != Shared.Models.DTO.Relay.RelayOperationEnum.None
                        && accessProperty.AssignedFunctions.Contains(f.Id)).Select(f => new FunctionOverviewAccessPointDTO()
                        {
                            AccessPoints = accessPointList,
                            Id = f.Id,
                            RelayId = f.RelayId,
                            Name = f.Name,
                            Type = f.FunctionType,
                            Operation = f.RelayOperation,
                            Duration = f.Duration,
                            OnlineStatus = Shared.Models.DTO.Device.DeviceOnlineStatus.Online,
                            DeviceId = appStateService.CurrentDeviceConnection.SerialNumber
                        });
                }
            }

            return Enumerable.Empty<FunctionOverviewAccessPointDTO>();
        }

        /// <summary>
        /// Single lookup over the batch form; an id that is not in the model gives null.
        /// </summary>
        public async Task<AccessPropertyDetailsDTO> GetAccessPropertyDetailsAsync(IDataAccess dataAccessGoodNature, Guid accessPropertyId)
        {
            var details = await GetAccessPropertyDetailsAsync(dataAccessGoodNature, new HashSet<Guid> { accessPropertyId }).ConfigureAwait(true);

            return details.TryGetValue(accessPropertyId, out var accessPropertyDetails) ? accessPropertyDetails : null;
        }

        /// <summary>
        /// Maps cached access properties to detail DTOs keyed by id; a null id set selects every
        /// property.
        /// </summary>
        public async Task<IDictionary<Guid, AccessPropertyDetailsDTO>> GetAccessPropertyDetailsAsync(IDataAccess dataAccessGoodNature, ISet<Guid> accessPropertyIds)
        {
            var localModelSystemCache = await StateSynchronizer.LoadFromCacheAsync(CancellationToken.None).ConfigureAwait(true);
            var localModeModel = localModelSystemCache;

            // UserName is null when no user in the model has the property's UserId. ToDictionary
            // throws if two properties share an id. Requested ids that are not in the model are
            // simply absent from the result.
            return localModeModel.AccessProperties.Where(a => accessPropertyIds == null || accessPropertyIds.Contains(a.Id)).Select((a) => new AccessPropertyDetailsDTO()
            {
                AccessPropertyId = a.Id,
                UserId = a.UserId,
                UserName = localModeModel.Users.FirstOrDefault(u => u.Id == a.UserId)?.Name,
                Type = a.Type
            }).ToDictionary(x => x.AccessPropertyId, x => x);
        }

        /// <summary>
        /// Counts the user's enrolled properties per credential type. For example, two enrolled
        /// fingers and one card give Finger: 2 and Card: 1. Types with no enrolled entry do not
        /// appear, and ToList runs the query before the method returns.
        /// </summary>
        public async Task<IEnumerable<AccessPropertyOverviewDTO>> GetAccessPropertyOverviewForUserAsync(Guid userId)
        {
            var localModelSystemCache = await StateSynchronizer.LoadFromCacheAsync(CancellationToken.None).ConfigureAwait(true);
            var localModeModel = localModelSystemCache;

            if (localModeModel == null)
            {
                return Enumerable.Empty<AccessPropertyOverviewDTO>();
            }

            return localModeModel.AccessProperties.Where(x => x.Enrolled.GetValueOrDefault()
                && x.UserId == userId).GroupBy(x => x.Type).Select(x => new AccessPropertyOverviewDTO()
                {
                    Type = x.Key,
                    EnrollmentCount = x.Count()
                }).ToList();
        }

        /// <summary>
        /// Has no body; the detail methods above read the synchronizer's cache on each call.
        /// </summary>
        public void InvalidateAccessPropertyDetailsCache(IEnumerable<Guid> accessPropertyIds)
        {
        }

        public void InvalidateAccessPropertyDetailCache(Guid accessPropertyId)
        {
        }
    }
}
