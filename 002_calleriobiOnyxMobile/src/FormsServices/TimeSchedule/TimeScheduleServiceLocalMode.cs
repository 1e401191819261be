/*
 * In local mode, every query answers false and the dialog call does nothing, completing at once
 * without awaiting anything.
 */
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.FormsServices.TimeSchedule
{
    /// <summary>
    /// Placeholder - time schedules currently aren't working with local mode
    /// </summary>
    public class TimeScheduleServiceLocalMode : ITimeScheduleService 
    {
        public Task<bool> PreventFunctionAssignmentAsync(string deviceId)
        {
            return Task.FromResult(false);
        }

        public Task<bool> IsGlobalTimeScheduleFullyConfiguredAsync()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// The refresh flag is ignored, and the answer is false either way.
        /// </summary>
        public Task<bool> IsTimeScheduleConfigurationAllowedAsync(bool refresh = false)
        {
            return Task.FromResult(false);
        }

        public Task ShowAssignmentNotPossibleDialogAsync()
        {
            return Task.CompletedTask;
        }
    }
}
