using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Mobile.Controls.TimePeriod;

namespace callerio.biOnyx.Mobile.Common.Validation
{
    /// <summary>
    /// A time window needs at least one weekday, and unless it lasts the whole day its start
    /// must lie before its end (the end is exclusive, so equal times never match).
    /// </summary>
    public static class TimeWindowValidator
    {
        public static bool IsValid(IEnumerable<DayChipViewModel> days, TimeSpan fromTime, TimeSpan toTime, bool isAllDay)
        {
            if (days == null || !days.Any(day => day.IsSelected))
            {
                return false;
            }

            return isAllDay || fromTime < toTime;
        }
    }
}
