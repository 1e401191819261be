using System;
using callerio.biOnyx.Mobile.Common.ViewModels;

namespace callerio.biOnyx.Mobile.Controls.TimePeriod
{
    /// <summary>
    /// One weekday chip of the days-of-week selector.
    /// </summary>
    public class DayChipViewModel : SelectableViewModel
    {
        public DayChipViewModel(DayOfWeek day)
        {
            this.Day = day;
        }

        public DayOfWeek Day { get; }
    }
}
