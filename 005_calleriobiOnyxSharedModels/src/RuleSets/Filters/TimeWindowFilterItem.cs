using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Shared.Models.RuleSets.Filters
{
    /// <summary>
    /// Days of the week as bit flags, so a time window can name several days.
    /// </summary>
    [Flags]
    public enum Weekdays
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64,
    }

    /// <summary>
    /// One window of a time schedule: from start to end (minutes after midnight) on the given days.
    /// </summary>
    public sealed class TimeWindowFilterItem : IEquatable<TimeWindowFilterItem>
    {
        public TimeWindowFilterItem(short start, short end, Weekdays weekdays)
        {
            Start = start;
            End = end;
            Weekdays = weekdays;
        }

        public short Start { get; }

        public short End { get; }

        public Weekdays Weekdays { get; }

        /// <summary>
        /// The window as the device's filter parameters.
        /// </summary>
        public IDictionary<string, object> ToParameters()
        {
            return new Dictionary<string, object>
            {
                { "start", Start },
                { "end", End },
                { "weekdays", (int)Weekdays },
            };
        }

        public bool Equals(TimeWindowFilterItem other)
        {
            return other is not null && Start == other.Start && End == other.End && Weekdays == other.Weekdays;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TimeWindowFilterItem);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Start, End, Weekdays);
        }
    }
}
