/*
 * One user's row for a time schedule: id, name, role, whether this schedule is assigned to them,
 * and an enabled flag.
 */
using System;
using callerio.biOnyx.Shared.Models.DTO.User;


namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public class TimeScheduleUserAssignmentDTO
    {
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public UserRole UserRole { get; set; }
        public bool IsTimeScheduleAssigned { get; set; }
        public bool IsEnabled { get; set; }
    }
}
