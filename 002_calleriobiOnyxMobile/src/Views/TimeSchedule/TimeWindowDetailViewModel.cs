/*
 * Wraps one time window record for display. The constructor turns its weekday set into a readable,
 * localized list and converts its start and end minutes into short time strings in the current
 * culture. It also marks the exact range of 0 to 1440 minutes as all day. These strings are
 * computed once, so setting TimeWindow later does not refresh them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.TimeSchedule
{
    public class TimeWindowDetailViewModel : BindableBase
    {
        private TimeWindowDTO timeWindow;

        private string selectedWeekdays;

        private string fromTime;

        private string toTime;

        private bool isAllDay;

        public TimeWindowDTO TimeWindow
        {
            get => this.timeWindow;
            set => this.SetProperty(ref this.timeWindow, value);
        }

        /// <summary>
        /// Reads through TimeWindow, so it throws if TimeWindow has been set to null.
        /// </summary>
        public int Id => this.TimeWindow.Id;

        public string SelectedWeekdays
        {
            get => this.selectedWeekdays;
            set => this.SetProperty(ref this.selectedWeekdays, value);
        }

        public string FromTime
        {
            get => this.fromTime;
            set => this.SetProperty(ref this.fromTime, value);
        }

        public string ToTime
        {
            get => this.toTime;
            set => this.SetProperty(ref this.toTime, value);
        }

        public bool IsAllDay
        {
            get => this.isAllDay;
            set => this.SetProperty(ref this.isAllDay, value);
        }

        public ICommand GoToEditTimeWindowCommand { get; }

        public TimeWindowDetailViewModel(TimeWindowDTO timeWindow, ICommand goToEditTimeWindowCommand = null)
        {
            this.TimeWindow = timeWindow;
            this.SelectedWeekdays = CreateWeekdaysString(this.TimeWindow.Weekdays);
            // Start and End are minutes from midnight. Their ticks become a DateTime on the first
            // calendar day, and "t" prints the short time. For example, Start 510 gives 08:30 in a
            // 24-hour culture or 8:30 AM in en-US. End 1440 falls on midnight of the next day and
            // prints as 00:00 or 12:00 AM.
            this.FromTime = new DateTime(TimeSpan.FromMinutes(timeWindow.Start).Ticks).ToString("t", CultureInfo.CurrentCulture);
            this.ToTime = new DateTime(TimeSpan.FromMinutes(timeWindow.End).Ticks).ToString("t", CultureInfo.CurrentCulture);
            // Only the exact range of 0 to 1440 counts as all day; 0 to 1439 does not.
            this.IsAllDay = timeWindow.Start == 0 && timeWindow.End == 1440;

            this.GoToEditTimeWindowCommand = goToEditTimeWindowCommand;
        }

        private static string CreateWeekdaysString(byte weekdays)
        {
            var dayOfWeekToShortNameConverter = new DayOfWeekToShortNameConverter();
            // The days come from the weekday byte through TimeWindowDTO.FromInt and are ordered
            // starting at the culture's first day of the week.
            var selectedDays = DateTimeHelper.SortDaysOfWeek(TimeWindowDTO.FromInt(weekdays), DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek);

            if (!selectedDays.Any())
            {
                return string.Empty;
            }

            if (selectedDays.Count() == 1)
            {
                // The ?? turns a null from the converter into an empty string. In the other
                // branches, concatenation already turns null into an empty string.
                return ConvertToShortName(selectedDays.First(), dayOfWeekToShortNameConverter) ?? "";
            }

            if (selectedDays.Count() == 2)
            {
                return ConvertToShortName(selectedDays.First(), dayOfWeekToShortNameConverter) + " " + Translations.And
                    + " " + ConvertToShortName(selectedDays.ElementAtOrDefault(1), dayOfWeekToShortNameConverter);
            }

            // With n days, the first n-1 short names are joined by commas and the last is added
            // after the localized "and", so four days A, B, C, D give "A, B, C and D". The one-day
            // case must stay above, because Aggregate on the empty result of Take(0) would throw.
            var daysString = selectedDays.Take(selectedDays.Count() - 1)
                .Select(x => ConvertToShortName(x, dayOfWeekToShortNameConverter)).Aggregate((x, y) => x + ", " + y);

            return daysString + " " + Translations.And + " " + ConvertToShortName(selectedDays.Last(), dayOfWeekToShortNameConverter);
        }

        /// <summary>
        /// The cast to string throws InvalidCastException if the converter returns a non-string
        /// value.
        /// </summary>
        private static string ConvertToShortName(DayOfWeek dayOfWeek, DayOfWeekToShortNameConverter dayOfWeekToShortNameConverter) =>
            (string)dayOfWeekToShortNameConverter.Convert(dayOfWeek, typeof(string), null!, CultureInfo.CurrentCulture);
    }
}
