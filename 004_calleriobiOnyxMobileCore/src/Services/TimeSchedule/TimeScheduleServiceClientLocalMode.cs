/*
 * Implements the time-schedule client with no requests. Every operation, including both cache
 * invalidations, throws NotSupportedException directly from the call, while
 * IsDeviceSupportingTimeScheduleAsync returns a completed false. Unlike the local webhook client,
 * invalidation here throws instead of doing nothing, so code that clears caches without checking
 * the mode fails.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;

namespace callerio.biOnyx.Mobile.Core.Services.TimeSchedule
{
    /// <inheritdoc />
    public class TimeScheduleServiceClientLocalMode : ITimeScheduleServiceClient
    {
        /// <inheritdoc />
        public Task<TimeScheduleOverviewDTO> GetTimeScheduleOverviewAsync()
        {
            // Thrown synchronously, because the method is not async and never returns a Task.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<CreateTimeWindowResult> CreateTimeWindowAsync(CreateTimeWindowDTO createTimeWindowDTO)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<IEnumerable<TimeWindowDTO>> GetTimeWindowsAsync(bool refresh = false)
        {
            throw new NotSupportedException();
        }
        
        /// <inheritDoc />
        public void InvalidateGetTimeWindowsCache()
        {
            // Throws rather than returning, so even a plain cache reset cannot be called in this
            // mode.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task UpdateTimeWindowAsync(UpdateTimeWindowDTO updateTimeWindowDTO)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task DeleteTimeWindowAsync(int timeWindowId)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<IEnumerable<TimeScheduleUserAssignmentDTO>> GetTimeScheduleAssignmentsAsync(bool refresh = false)
        {
            throw new NotSupportedException();
        }

        /// <inheritDoc />
        public void InvalidateGetTimeScheduleAssignmentsCache()
        {
            // Behaves like the time-window invalidation above: it throws instead of being a no-op.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task AssignUsersToTimeScheduleAsync(AssignTimeScheduleDTO assignTimeScheduleDTO)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc cref="ITimeScheduleServiceClient" />
        public Task<bool> IsDeviceSupportingTimeScheduleAsync(string deviceId)
        {
            // not implemented in local mode
            return Task.FromResult(false);
        }
    }
}
