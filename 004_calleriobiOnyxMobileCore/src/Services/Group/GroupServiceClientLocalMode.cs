/*
 * Serves the group overview with no server or state access, returning a fixed list of one entry.
 */
using callerio.biOnyx.Shared.Models.DTO.Group;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Group
{
    public class GroupServiceClientLocalMode : IGroupServiceClient
    {
        /// <summary>
        /// Task.FromResult hands back an already completed task, so awaiting never suspends and
        /// never fails.
        /// </summary>
        public Task<IEnumerable<GroupOverviewDTO>> GetGroupOverviewForCurrentSystemAsync()
            => Task.FromResult((IEnumerable<GroupOverviewDTO>)new GroupOverviewDTO[] {
                new GroupOverviewDTO
                {
                    Id = 0,
                    Name = "Local Mode",
                }
            });
    }
}
