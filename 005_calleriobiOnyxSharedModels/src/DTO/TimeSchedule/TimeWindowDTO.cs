/*
 * Represents one schedule time window as a weekday bitmask plus start and end minutes after
 * midnight, and tests whether a moment falls inside it. FromInt and FromDayOfWeek convert between
 * the bitmask and DayOfWeek lists through the two single-day mapping methods. InTimeWindow decodes
 * the mask with FromInt, then compares the moment against the window on its own date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.RuleSets.Filters;


namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public class TimeWindowDTO
    {
        public int Id { get; set; }

        public byte Weekdays { get; set; }

        /// <summary>
        /// Minutes after midnight, 0 to 1440 per the validators.
        /// </summary>
        public Int16 Start { get; set; }

        //the effective endtime should never exceed 00:00, because this is considered the next day (go figure)
        public Int16 End { get; set; }

        public static IEnumerable<DayOfWeek> FromInt(int timeWindowWeekday)
        {
            var values = new List<DayOfWeek>();
            if (timeWindowWeekday == 0)
            {
                return values;
            }

            // A Weekdays value counts when all its bits are set in the input; results follow the
            // enum's value order, and bits matching no member are dropped.
            var weekdays = ((Weekdays[])Enum.GetValues(typeof(Weekdays))).Select(day => (int)day).ToArray();
            foreach (var weekday in weekdays)
            {
                if ((timeWindowWeekday & weekday) == weekday)
                {
                    values.Add(WeekdayToDayOfWeek((Weekdays)weekday));
                }
            }

            return values;
        }

        /// <summary>
        /// Duplicate days are harmless under OR; an empty sequence gives 0, and a null one throws
        /// from Any.
        /// </summary>
        public static int FromDayOfWeek(IEnumerable<DayOfWeek> values)
        {
            if (!values.Any())
            {
                return 0;
            }

            var timeWindowWeekday = 0;
            foreach (var dayOfWeek in values!)
            {
                timeWindowWeekday |= (int)TimeWindowDTO.DayOfWeekToTimeWindowWeekday(dayOfWeek);
            }

            return timeWindowWeekday;
        }

        /// <summary>
        /// Throws ArgumentException for values outside the seven named days, for example
        /// (DayOfWeek)7.
        /// </summary>
        public static Weekdays DayOfWeekToTimeWindowWeekday(DayOfWeek dayOfWeek)
        {
            return dayOfWeek switch
            {
                DayOfWeek.Sunday => RuleSets.Filters.Weekdays.Sunday,
                DayOfWeek.Monday => RuleSets.Filters.Weekdays.Monday,
                DayOfWeek.Tuesday => RuleSets.Filters.Weekdays.Tuesday,
                DayOfWeek.Wednesday => RuleSets.Filters.Weekdays.Wednesday,
                DayOfWeek.Thursday => RuleSets.Filters.Weekdays.Thursday,
                DayOfWeek.Friday => RuleSets.Filters.Weekdays.Friday,
                DayOfWeek.Saturday => RuleSets.Filters.Weekdays.Saturday,
                _ => throw new ArgumentException($"Unknown DayOfWeek:{dayOfWeek}"),
            };
        }

        public static DayOfWeek WeekdayToDayOfWeek(Weekdays weekday)
        {
            return weekday switch
            {
                RuleSets.Filters.Weekdays.Sunday => DayOfWeek.Sunday,
                RuleSets.Filters.Weekdays.Monday => DayOfWeek.Monday,
                RuleSets.Filters.Weekdays.Tuesday => DayOfWeek.Tuesday,
                RuleSets.Filters.Weekdays.Wednesday => DayOfWeek.Wednesday,
                RuleSets.Filters.Weekdays.Thursday => DayOfWeek.Thursday,
                RuleSets.Filters.Weekdays.Friday => DayOfWeek.Friday,
                RuleSets.Filters.Weekdays.Saturday => DayOfWeek.Saturday,
                _ => throw new ArgumentException($"Unknown weekday:{weekday}")
            };
        }

        public TimeWindowFilterItem ToFilterItem()
        {
            return new TimeWindowFilterItem(Start, End, (Weekdays)Weekdays);
        }

        public override bool Equals(object? obj)
        {
            if (obj is TimeWindowDTO timeScheduleDTO)
            {
                // Id takes part, so windows with equal days and times but different Ids compare
                // unequal; GetHashCode combines the same four fields.
                return Id == timeScheduleDTO.Id &&
                       Weekdays == timeScheduleDTO.Weekdays &&
                       Start == timeScheduleDTO.Start &&
                       End == timeScheduleDTO.End;
            }
            return false;
        }

        public override int GetHashCode() => HashCode.Combine(Id, Weekdays, Start, End);


        public bool InTimeWindow(DateTime dateTime)
        {
            var activeInterval = FromInt(Weekdays);
            if (!activeInterval.Contains(dateTime.DayOfWeek))
            {
                return false;
            }

            // The bounds are built on the moment's own date with no time zone conversion, and
            // DateTime comparison ignores Kind.
            var start = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, DateTimeKind.Unspecified);
            start = start.AddMinutes(Start);
            var end = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, DateTimeKind.Unspecified);
            end = end.AddMinutes(End);

            // The interval is half-open: with Start 480 and End 1020, a matching day holds 08:00
            // up to but not including 17:00. End 1440 reaches the next midnight, and Start equal
            // to End matches nothing.
            if (start <= dateTime && dateTime < end)
            {
                return true;
            }
            return false;
        }
    }
}
