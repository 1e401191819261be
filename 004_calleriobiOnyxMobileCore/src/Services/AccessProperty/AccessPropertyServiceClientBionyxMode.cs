/*
 * Reads and changes access properties through REST paths scoped to the current system id, using
 * IDataAccess for transport and CachingService for two cached reads: one property's details and
 * the functions assigned to one property. Cache keys are the request paths themselves, rebuilt
 * from the current system id on every call, so entries for different systems never share a key.
 * Assign calls send their request first and only then drop the cached function list of each
 * affected property. Deletion is attempted in every system of the current user, with failures
 * logged per system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Shared.Models;
using callerio.biOnyx.Shared.Models.DTO;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace callerio.biOnyx.Mobile.Core.Services.AccessProperty
{
    /// <summary>
    /// Service that provides access properties.
    /// </summary>
    public class AccessPropertyServiceClientBionyxMode : IAccessPropertyServiceClient
    {
        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;
        private readonly CachingService cachingService;
        private readonly IUserServiceClient userServiceClient;
        private readonly ILogger<AccessPropertyServiceClientBionyxMode> logger;

        /// <summary>
        /// Controller segment shared by every path below, giving paths such as
        /// System/{systemId}/AccessProperty/{id}.
        /// </summary>
        private const string RestController = "AccessProperty";

        public AccessPropertyServiceClientBionyxMode(
            IDataAccess dataAccess,
            IAppStateService appStateService,
            IUserServiceClient userServiceClient,
            CachingService cachingService,
            ILogger<AccessPropertyServiceClientBionyxMode> logger)
        {
            // Any null dependency fails construction with ArgumentNullException rather than
            // failing later on first use.
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService =
                appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.cachingService = cachingService ?? throw new ArgumentNullException(nameof(cachingService));
            this.userServiceClient =
                userServiceClient ?? throw new ArgumentNullException(nameof(userServiceClient));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Task<IEnumerable<AccessPropertyOverviewDTO>> GetAccessPropertyOverviewForUserAsync(Guid userId)
        {
            return dataAccess.GetAsync<IEnumerable<AccessPropertyOverviewDTO>>(
                $"System/{appStateService.GetCurrentSystemId()}/{RestController}/overview/{userId}");
        }

        public Task<IEnumerable<FingerDTO>> GetEnrolledFingersForUserAsync(Guid userId)
        {
            return dataAccess.GetAsync<IEnumerable<FingerDTO>>(
                $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{userId}/fingers");
        }

        public Task<IEnumerable<FingerUserDTO>> GetEnrolledFingersForAllUsersAsync()
        {
            return dataAccess.GetAsync<IEnumerable<FingerUserDTO>>(
                $"System/{appStateService.GetCurrentSystemId()}/{RestController}/allfingers");
        }

        public async Task AssignAccessPropertyToFunctionsAndAccessPointAsync(Guid accessPropertyId,
            FunctionApAccessPropertyAssignmentDto assignments)
        {
            await dataAccess.PostAsync(
                $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{accessPropertyId}/assign",
                assignments).ConfigureAwait(true);
            // Runs only after PostAsync completes without throwing, so a failed assignment leaves
            // the cached function list untouched.
            InvalidateGetFunctionsForAccessPropertyCache(accessPropertyId);
        }

        public async Task AssignAccessPropertiesAsync(FunctionAccessPropertiesAssignmentDTO assignments)
        {
            await dataAccess.PostAsync(
                $"System/{appStateService.GetCurrentSystemId()}/{RestController}/assignProperties",
                assignments).ConfigureAwait(true);

            // With a null or empty id list the post has still been sent; there is simply no cache
            // entry to drop.
            if (assignments.AccessPropertyIds == null || !assignments.AccessPropertyIds.Any()) return;
            
            foreach (Guid accessPropertyId in assignments.AccessPropertyIds)
            {
                InvalidateGetFunctionsForAccessPropertyCache(accessPropertyId);
            }
        }

        public Task<IEnumerable<FunctionOverviewAccessPointDTO>> GetFunctionsForAccessPropertyAsync(Guid accessPropertyId, bool refresh = true)
        {
            string url = GetFunctionsForAccessPropertyUrl(accessPropertyId);

            // With refresh true (the default) the entry is removed before the lookup, so
            // GetAndUpdateAsync finds no earlier value under this key; pass false to let an
            // existing entry stand.
            if (refresh)
            {
                InvalidateGetFunctionsForAccessPropertyCache(accessPropertyId);
            }

            return cachingService
                .GetAndUpdateAsync(url, () => dataAccess.GetAsync<IEnumerable<FunctionOverviewAccessPointDTO>>(url));
        }

        public async Task DeleteAccessPropertyAsync(Guid accessPropertyId)
        {
            // If fetching the systems throws, nothing is deleted and no cache entry is removed.
            IEnumerable<UserSystemDTO> userSystems =
                await userServiceClient
                    .GetSystemsForCurrentUserAsync(false)
                    .ConfigureAwait(true);

            foreach (UserSystemDTO userSystemDto in userSystems)
            {
                // Each system gets its own try, so one failing delete does not stop the remaining
                // systems from being tried.
                try
                {
                    // We try to remove the access-property in all our systems
                    await dataAccess
                        .DeleteAsync($"System/{userSystemDto.SystemId}/{RestController}/{accessPropertyId}")
                        .ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Cannot delete access-property from system");
                }
            }

            // Only the current system's key is removed, even though deletion was attempted in
            // every system.
            InvalidateGetFunctionsForAccessPropertyCache(accessPropertyId);
        }

        public Task DeleteAllAccessPropertiesOfUserAsync(Guid userId)
        {
            throw new NotSupportedException();
        }

        public async Task<AccessPropertyDetailsDTO> GetAccessPropertyDetailsAsync(
            IDataAccess dataAccessGoodNature,
            Guid accessPropertyId)
        {
            // The cache key comes from the current system id, while the fetch goes through the
            // caller-supplied data access.
            string url = GetAccessPropertyDetailsUrl(accessPropertyId);
            AccessPropertyDetailsDTO accessPropertyDetailsDto = await cachingService
                .GetAndUpdateAsync(
                    url,
                    () => dataAccessGoodNature.GetAsync<AccessPropertyDetailsDTO>(url)).ConfigureAwait(true);
            
            return accessPropertyDetailsDto;
        }

        public async Task<IDictionary<Guid, AccessPropertyDetailsDTO>> GetAccessPropertyDetailsAsync(
            IDataAccess dataAccessGoodNature,
            ISet<Guid> accessPropertyIds)
        {
            // Batch lookup posts the whole id set in one request and bypasses the cache entirely,
            // unlike the single-id overload.
            var json = await dataAccess
                .PostWithResultAsync($"System/{appStateService.GetCurrentSystemId()}/{RestController}/batch",
                    accessPropertyIds).ConfigureAwait(false);
            var accessPropertyDetails =
                JsonConvert.DeserializeObject<IReadOnlyList<AccessPropertyDetailsDTO>>(json);
            // ToDictionary throws ArgumentException if the response holds two entries with the
            // same AccessPropertyId, and throws if the JSON deserializes to null.
            return accessPropertyDetails.ToDictionary(x => x.AccessPropertyId, x => x);
        }

        public void InvalidateAccessPropertyDetailsCache(IEnumerable<Guid> accessPropertyIds)
        {
            foreach (Guid accessPropertyId in accessPropertyIds)
            {
                // Removes each id's details key for the current system only; ids cached while
                // another system was current keep their entries.
                cachingService.Remove(GetAccessPropertyDetailsUrl(accessPropertyId));
            }
        }

        public void InvalidateAccessPropertyDetailCache(Guid accessPropertyId)
        {
            cachingService.Remove(GetAccessPropertyDetailsUrl(accessPropertyId));
        }

        private string GetAccessPropertyDetailsUrl(Guid accessPropertyId)
        {
            // The same path serves as the details cache key and as the DeleteAsync path for the
            // current system.
            return $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{accessPropertyId}";
        }

        private void InvalidateGetFunctionsForAccessPropertyCache(Guid accessPropertyId)
        {
            cachingService.Remove(GetFunctionsForAccessPropertyUrl(accessPropertyId));
        }

        private string GetFunctionsForAccessPropertyUrl(Guid accessPropertyId)
        {
            // Functions list key, e.g.
            // System/{systemId}/AccessProperty/{accessPropertyId}/functions; used both for the
            // request and for invalidation.
            return $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{accessPropertyId}/functions";
        }

        public Task<Guid> CreateAccessPropertyAsync(Guid userId, FingerIdentifier fingerId,
            bool isEnrolled = true)
        {
            return Task.FromResult(Guid.Empty);
        }
    }
}
