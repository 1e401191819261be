using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.FormsServices.TimeSchedule
{
    /// <summary>
    /// Whether time schedules may be configured and functions assigned, in the app's current mode.
    /// </summary>
    public interface ITimeScheduleService
    {
        Task<bool> IsTimeScheduleConfigurationAllowedAsync(bool refresh = false);

        Task<bool> IsGlobalTimeScheduleFullyConfiguredAsync();

        Task ShowAssignmentNotPossibleDialogAsync();

        Task<bool> PreventFunctionAssignmentAsync(string deviceId);
    }
}
