/*
 * Declares time schedule management: an overview, creating, listing, updating and deleting time
 * windows, assigning users to schedules, and checking whether a device supports them. The two list
 * reads take refresh flags that default to false, and each has its own invalidation method.
 */
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.TimeSchedule
{
    public interface ITimeScheduleServiceClient
    {
        Task<TimeScheduleOverviewDTO> GetTimeScheduleOverviewAsync();
        
        Task<CreateTimeWindowResult> CreateTimeWindowAsync(CreateTimeWindowDTO createTimeWindowDTO);

        Task<IEnumerable<TimeWindowDTO>> GetTimeWindowsAsync(bool refresh = false);

        void InvalidateGetTimeWindowsCache();

        Task UpdateTimeWindowAsync(UpdateTimeWindowDTO updateTimeWindowDTO);

        /// <summary>
        /// Deletes by int id, while updates pass a whole UpdateTimeWindowDTO.
        /// </summary>
        Task DeleteTimeWindowAsync(int timeWindowId);

        Task<IEnumerable<TimeScheduleUserAssignmentDTO>> GetTimeScheduleAssignmentsAsync(bool refresh = false);

        void InvalidateGetTimeScheduleAssignmentsCache();

        Task AssignUsersToTimeScheduleAsync(AssignTimeScheduleDTO assignTimeScheduleDTO);

        Task<bool> IsDeviceSupportingTimeScheduleAsync(string deviceId);
    }
}
