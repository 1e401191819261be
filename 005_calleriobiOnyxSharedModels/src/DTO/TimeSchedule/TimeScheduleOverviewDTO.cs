/*
 * Counts shown for a time schedule: its time windows and its assigned users.
 */
namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public class TimeScheduleOverviewDTO
    {
        public int NumberOfTimeWindows { get; set; }
        public int NumberOfAssignedUsers { get; set; }
    }
}
