using callerio.biOnyx.Shared.Models.DTO.Group;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Group
{
    /// <summary>
    /// Read-only contract for the groups of the current system.
    /// </summary>
    public interface IGroupServiceClient
    {
        /// <summary>
        /// Gets the groups overview for current system.
        /// </summary>
        /// <returns>Returns an Task with the Enumerable of GroupOverviewDTO object.</returns>
        Task<IEnumerable<GroupOverviewDTO>> GetGroupOverviewForCurrentSystemAsync();
    }
}
