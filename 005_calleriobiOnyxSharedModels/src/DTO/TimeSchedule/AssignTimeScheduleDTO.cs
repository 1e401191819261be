/*
 * Request body carrying the ids of users assigned to a time schedule.
 */
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public class AssignTimeScheduleDTO
    {
        public IEnumerable<Guid> AssignedUserIds { get; set; }
    }
}
