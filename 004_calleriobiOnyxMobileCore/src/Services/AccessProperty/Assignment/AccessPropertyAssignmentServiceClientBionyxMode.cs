/*
 * Fetches access-property assignments from the backend. It POSTs the caller's filter to the
 * assignment controller of the current system and returns the list that IDataAccess deserializes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.AccessPropertyAssignments;

namespace callerio.biOnyx.Mobile.Core.Services.AccessProperty.Assignment
{
    public class AccessPropertyAssignmentServiceClientBionyxMode : IAccessPropertyAssignmentServiceClient
    {
        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;

        private const string RestController = "AccessPropertyAssignment";

        public AccessPropertyAssignmentServiceClientBionyxMode(IDataAccess dataAccess, IAppStateService appStateService)
        {
            // Both dependencies are required; passing null throws ArgumentNullException.
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        public Task<IEnumerable<AccessPropertyAssignmentDto>> GetAccessPropertyAssignmentsAsync(AccessPropertyAssignmentFilterDto accessPropertyAssignmentFilterDto)
        {
            return dataAccess.PostWithResultAsync<IEnumerable<AccessPropertyAssignmentDto>, AccessPropertyAssignmentFilterDto>(GetAssignmentsUrl(), accessPropertyAssignmentFilterDto);
        }
        /// <summary>
        /// Built on each call in the form System/{system id}/AccessPropertyAssignment, so the path
        /// follows whichever system is current at that moment.
        /// </summary>
        private string GetAssignmentsUrl() =>
            $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}";
    }
}
