using System;
using System.Globalization;

namespace callerio.biOnyx.Shared.Helpers
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// ISO 8601 text with milliseconds, e.g. 2023-05-01T12:30:00.000Z for a UTC time.
        /// </summary>
        public static string ToStringIso8601(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "null" for no time.
        /// </summary>
        public static string ToStringIso8601(this DateTime? value)
        {
            return value.HasValue ? value.Value.ToStringIso8601() : "null";
        }
    }
}
