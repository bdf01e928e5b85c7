/*
 * Turns shift strings such as "Mon-Fri 06:00 AM - 06:00 PM EST" into ShiftInfo objects and finds
 * when the nearest of several shifts starts. DenormalizeShiftToObject passes the first
 * space-separated token to ParseWeekDays and feeds each dash-separated half of the rest through
 * RemoveTimezone into DateTime.TryParse. CalculateNearestTicksToShift reads only Days, From.Time
 * and To.Time from the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvorix.IxroNor.Agent.Helpers
{
    internal static class ShiftsHelper
    {
        /// <summary>
        /// A single word such as "18:00" is returned unchanged; longer input keeps just its first
        /// two words, dropping a trailing zone like "EST".
        /// </summary>
        private static string RemoveTimezone(string timeString)
        {
            if (string.IsNullOrWhiteSpace(timeString))
                return timeString;

            var parts = timeString.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return parts.Length >= 2 ? $"{parts[0]} {parts[1]}" : timeString; // Take only e.g. "06:00 PM"
        }

        internal static ShiftInfo DenormalizeShiftToObject(string rawShift)
        {
            var result = new ShiftInfo();

            if (string.IsNullOrWhiteSpace(rawShift))
                return result;

            var parts = rawShift.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // The day list must be one token with no spaces, because every later word is joined
            // into the time part.
            var weekDaysPart = parts[0];
            result.Days = ParseWeekDays(weekDaysPart);

            if (parts.Length > 1)
            {
                var timePart = string.Join(' ', parts.Skip(1));
                // Only the first two dash pieces are read, and each keeps just its time of day; a
                // piece that fails to parse leaves From or To null.
                var times = timePart.Split('-');

                if (times.Length >= 1 && DateTime.TryParse(RemoveTimezone(times[0].Trim()), out var from))
                    result.From = new ShiftTime{Time = from.TimeOfDay};

                if (times.Length > 1 && DateTime.TryParse(RemoveTimezone(times[1].Trim()), out var to))
                    result.To = new ShiftTime{Time = to.TimeOfDay };
            }

            return result;
        }

        /// <summary>
        /// Accepts comma-separated three-letter names and ranges; ranges wrap past Sunday, so
        /// "Fri-Mon" gives Friday, Saturday, Sunday, Monday. Unknown names and malformed ranges are
        /// dropped, and repeated days are kept.
        /// </summary>
        internal static DayOfWeek[] ParseWeekDays(string weekDaysString)
        {
            var days = new List<DayOfWeek>();

            if (string.IsNullOrWhiteSpace(weekDaysString))
                return days.ToArray();

            var parts = weekDaysString.Trim().Split(',', StringSplitOptions.RemoveEmptyEntries);

            foreach (var part in parts)
            {
                if (part.Contains('-'))
                {
                    var range = part.Split('-', StringSplitOptions.RemoveEmptyEntries);
                    if (range.Length == 2)
                    {
                        var start = ParseShiftDay(range[0]);
                        var end = ParseShiftDay(range[1]);
                        if (start.HasValue && end.HasValue)
                        {
                            var current = start.Value;
                            while (current != end.Value)
                            {
                                days.Add(current);
                                // Modulo 7 steps Saturday (6) to Sunday (0), so the loop reaches
                                // end within seven steps.
                                current = (DayOfWeek)(((int)current + 1) % 7);
                            }
                            days.Add(end.Value);
                        }
                    }
                }
                else
                {
                    var day = ParseShiftDay(part.Trim());
                    if (day.HasValue)
                    {
                        days.Add(day.Value);
                    }
                }
            }

            return days.ToArray();
        }

        /// <summary>
        /// Keys match case-insensitively, but full names like "Monday" have no entry and yield
        /// null.
        /// </summary>
        private static readonly Dictionary<string, DayOfWeek> DaysMapping =
            new Dictionary<string, DayOfWeek>(StringComparer.OrdinalIgnoreCase)
            {
                ["Mon"] = DayOfWeek.Monday,
                ["Tue"] = DayOfWeek.Tuesday,
                ["Wed"] = DayOfWeek.Wednesday,
                ["Thu"] = DayOfWeek.Thursday,
                ["Fri"] = DayOfWeek.Friday,
                ["Sat"] = DayOfWeek.Saturday,
                ["Sun"] = DayOfWeek.Sunday
            };

        internal static DayOfWeek? ParseShiftDay(string shiftDay)
        {
            return DaysMapping.TryGetValue(shiftDay, out var day) ? day : (DayOfWeek?)null;
        }

        /// <summary>
        /// Returns 0 as soon as the local time falls inside a shift on one of its days; otherwise
        /// the smallest DateTime.Ticks value among the next starts of all shifts with Days, From
        /// and To set, an absolute timestamp rather than a delay, or long.MaxValue when none
        /// qualifies.
        /// </summary>
        internal static long CalculateNearestTicksToShift(List<ShiftInfo> shifts)
        {
            var nearestTicks = long.MaxValue;
            var currentTime = DateTimeOffset.Now;

            foreach (var shift in shifts)
            {
                if (shift.From == null || shift.To == null || shift.Days == null || shift.Days.Length == 0)
                    continue;

                var validDays = shift.Days
                    .OrderBy(day => day)
                    .ToList();

                // Takes the first day later this week in Sunday-first order, or today if the shift
                // has not ended yet; on Wednesday 20:00 a Mon-Fri shift ending 18:00 skips today
                // and picks Thursday.
                var upcomingDay = validDays
                    .Where(day =>
                        (day == currentTime.DayOfWeek &&
                         currentTime.TimeOfDay <= shift.To.Time) ||
                        day > currentTime.DayOfWeek)
                    .Cast<DayOfWeek?>()
                    .FirstOrDefault();
                // With no later day this week the earliest day is used and seven days are added
                // below, so on Saturday a Mon-Fri shift resolves to Monday: 1 - 6 + 7 = 2 days
                // ahead.
                var nearestDay = upcomingDay ?? validDays[0];
                if (nearestDay == currentTime.DayOfWeek && (currentTime.TimeOfDay >= shift.From.Time && currentTime.TimeOfDay <= shift.To.Time))
                {
                    return 0;
                }

                var nearestDayTime = currentTime.Date
                    .AddDays((int)nearestDay - (int)currentTime.DayOfWeek + (upcomingDay.HasValue ? 0 : 7))
                    .Add(shift.From.Time);

                var nearestDayTicks = nearestDayTime.Ticks;
                if (nearestDayTicks < nearestTicks)
                {
                    nearestTicks = nearestDayTicks;
                }
            }

            return nearestTicks;
        }
    }

    /// <summary>
    /// One parsed shift; Days, From and To can each be null when input is blank or a time fails to
    /// parse.
    /// </summary>
    internal class ShiftInfo
    {
        public string Raw { get; set; }

        public DayOfWeek[] Days { get; set; }

        public ShiftTime From { get; set; }

        public ShiftTime To { get; set; }
    }

    internal class ShiftTime
    {
        public int Hour { get; set; }

        public int Minute { get; set; }

        public bool AM { get; set; }

        public TimeSpan Time { get; set; }
    }
}
