using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace callerio.biOnyx.Shared.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Whether the text contains the part, compared as the current culture compares text, ignoring
        /// case; an empty part is contained in every text, no text contains nothing.
        /// </summary>
        public static bool ContainsSubstringCultureAware(this string value, string part)
        {
            if (string.IsNullOrEmpty(part))
            {
                return true;
            }

            if (value == null)
            {
                return false;
            }

            return CultureInfo.CurrentCulture.CompareInfo.IndexOf(value, part, CompareOptions.IgnoreCase) >= 0;
        }
    }

    public static class DateTimeHelper
    {
        /// <summary>
        /// The days in week order starting with <paramref name="firstDayOfWeek"/>, e.g. Monday to Sunday
        /// for cultures whose week starts on Monday.
        /// </summary>
        public static IEnumerable<DayOfWeek> SortDaysOfWeek(IEnumerable<DayOfWeek> days, DayOfWeek firstDayOfWeek)
        {
            if (days == null)
            {
                return Enumerable.Empty<DayOfWeek>();
            }

            return days.OrderBy(d => ((int)d - (int)firstDayOfWeek + 7) % 7).ToList();
        }
    }
}
