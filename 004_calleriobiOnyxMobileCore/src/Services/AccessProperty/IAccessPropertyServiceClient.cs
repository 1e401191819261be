/*
 * Declares asynchronous operations on access properties: reading a user's overviews and enrolled
 * fingers, assigning properties to functions and access points, deleting one property or all of a
 * user's, and fetching details. Synchronous calls invalidate details by id.
 */
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Function;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.AccessProperty
{
    public interface IAccessPropertyServiceClient
    {
        Task<IEnumerable<AccessPropertyOverviewDTO>> GetAccessPropertyOverviewForUserAsync(Guid userId);

        Task<IEnumerable<FingerDTO>> GetEnrolledFingersForUserAsync(Guid userId);

        Task<IEnumerable<FingerUserDTO>> GetEnrolledFingersForAllUsersAsync();

        Task AssignAccessPropertyToFunctionsAndAccessPointAsync(Guid accessPropertyId, FunctionApAccessPropertyAssignmentDto assignments);

        Task AssignAccessPropertiesAsync(FunctionAccessPropertiesAssignmentDTO assignments);

        /// <summary>
        /// refresh defaults to true, so a call that omits it behaves as if a refresh had been
        /// requested.
        /// </summary>
        Task<IEnumerable<FunctionOverviewAccessPointDTO>> GetFunctionsForAccessPropertyAsync(
            Guid accessPropertyId,
            bool refresh = true);

        Task DeleteAccessPropertyAsync(Guid accessPropertyId);

        Task DeleteAllAccessPropertiesOfUserAsync(Guid userId);

        Task<AccessPropertyDetailsDTO> GetAccessPropertyDetailsAsync(IDataAccess dataAccessGoodNature, Guid accessPropertyId);

        /// <summary>
        /// This overload takes an ISet, so no Guid can appear twice in the request, and it returns
        /// the details in a dictionary keyed by Guid. Both overloads need an IDataAccess from the
        /// caller.
        /// </summary>
        Task<IDictionary<Guid, AccessPropertyDetailsDTO>> GetAccessPropertyDetailsAsync(IDataAccess dataAccessGoodNature, ISet<Guid> accessPropertyIds);

        public void InvalidateAccessPropertyDetailCache(Guid accessPropertyId);

        /// <summary>
        /// The single-id and multi-id invalidation calls return nothing.
        /// </summary>
        public void InvalidateAccessPropertyDetailsCache(IEnumerable<Guid> accessPropertyIds);
    }
}
