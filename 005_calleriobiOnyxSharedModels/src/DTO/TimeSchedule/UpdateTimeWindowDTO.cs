/*
 * Changes to an existing time window, named by TimeWindowId: a weekday bitmask plus start and end
 * minutes.
 */
using System;


namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public class UpdateTimeWindowDTO
    {
        public int TimeWindowId { get; set; }

        public byte Weekdays { get; set; }

        public Int16 Start { get; set; }

        public Int16 End { get; set; }
    }
}
