/*
 * Input for a new time window: a weekday bitmask plus start and end in minutes.
 */
using System;


namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public class CreateTimeWindowDTO
    {
        public byte Weekdays { get; set; }

        public Int16 Start { get; set; }

        public Int16 End { get; set; }
    }
}
