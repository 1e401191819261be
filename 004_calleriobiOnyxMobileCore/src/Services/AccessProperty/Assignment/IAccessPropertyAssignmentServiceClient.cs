/*
 * Declares a single asynchronous query that takes a filter DTO and returns the matching access
 * property assignments as an IEnumerable.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessPropertyAssignments;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.AccessProperty.Assignment
{
    public interface IAccessPropertyAssignmentServiceClient
    {
        Task<IEnumerable<AccessPropertyAssignmentDto>> GetAccessPropertyAssignmentsAsync(AccessPropertyAssignmentFilterDto accessPropertyAssignmentFilterDto);
    }
}
