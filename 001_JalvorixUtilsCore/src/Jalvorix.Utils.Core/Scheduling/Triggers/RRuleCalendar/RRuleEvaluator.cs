/*
 * Computes the next occurrence of an Ical.Net recurrence pattern after a given instant, counting
 * from a fixed start date. GetTimeAfter drives the search: FindNextCandidates turns the start date
 * and the iteration counter into a reference date through ApplyFrequency, expands or filters it
 * through the BYxxx rule parts in a fixed order, trims it by Until, and advances the counter
 * through GetNextIteration. Each non-empty batch is cached in RecurrenceSet and answers lookups
 * while the requested instant lies before its last entry. The counter and the cache persist
 * between calls and the counter only grows, so an instance keeps its position from one call to the
 * next. The Limit methods project the reference date to the earliest instant that could meet the
 * BYxxx limits, which lets GetNextIteration skip intervals that cannot match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ical.Net;
using Ical.Net.DataTypes;
using Ical.Net.Serialization.DataTypes;
using Jalvorix.Utils.Core.Extensions;

namespace Jalvorix.Utils.Core.Scheduling.Triggers.RRuleCalendar;

public class RRuleEvaluator
{
    /// <summary>
    /// Cap on consecutive empty batches in GetTimeAfter; it stops the loop when no Until bounds the
    /// search and the rule yields nothing.
    /// </summary>
    private const int MaxAttempts = 31622400;

    private readonly RecurrencePattern _pattern;
    private readonly DateTimeOffset _startDate;
    /// <summary>
    /// Number of frequency intervals already stepped past the start date; set only by
    /// GetNextIteration, which always returns at least one more than its current value.
    /// </summary>
    private int _iteration;
    /// <summary>
    /// Reference date of the batch built most recently; GetTimeAfter also reads it to stop once it
    /// has passed Until.
    /// </summary>
    private DateTimeOffset _referenceDate;

    /// <summary>
    /// Holds the most recent non-empty batch, sorted. It is cleared only when a lookup falls at or
    /// after its last entry, so at most one batch is held at a time.
    /// </summary>
    private List<DateTimeOffset> RecurrenceSet { get; } = new List<DateTimeOffset>();

    public RRuleEvaluator(RecurrencePattern pattern, DateTimeOffset startDate)
    {
        _pattern = pattern;
        _startDate = startDate;
    }

    /// <summary>
    /// Returns the first generated occurrence strictly later than afterTime, or null when Until has
    /// been passed or MaxAttempts empty batches arrive in a row.
    /// </summary>
    public DateTimeOffset? GetTimeAfter(DateTimeOffset afterTime)
    {
        // If we have no more work to do, then return NULL
        if (_pattern.Until != null &&
            afterTime > _pattern.Until.AsUtc)
        {
            return null;
        }

        // Counts empty batches since the last non-empty one; it is reset whenever candidates are
        // found.
        int attempts = 0;

        bool isComplete = false;

        while (!isComplete)
        {
            // A cached batch can only answer when afterTime is before its last entry; otherwise
            // nothing in it is later than afterTime and it is discarded.
            if (RecurrenceSet.Count != 0)
            {
                DateTimeOffset? unviewedDate = null;
                if (afterTime < RecurrenceSet[RecurrenceSet.Count - 1])
                {
                    // The cache is sorted, so First gives the earliest occurrence after afterTime.
                    unviewedDate = RecurrenceSet.First(i => i > afterTime);
                    return unviewedDate;
                }

                RecurrenceSet.Clear();
            }

            // Get the list of dates that match the current RRULE
            List<DateTimeOffset> nextSet = FindNextCandidates().ToList();

            // We receive some matches, so let's put those into our result
            // set, and add those to events already received.
            if (!nextSet.Any())
            {
                // Not enough events, so look until we find some, but don't loop forever!
                attempts++;
                // With Until set, a reference date past Until ends the search, because
                // FindNextCandidates returns nothing from then on.
                if (attempts > MaxAttempts
                    || (_pattern.Until != null && _referenceDate > _pattern.Until.AsUtc))
                {
                    isComplete = true;
                }
            }
            else
            {
                // After this batch is cached, the loop runs again and the cache check at the top
                // either answers or clears it and fetches the next batch.
                attempts = 0;
                RecurrenceSet.AddRange(nextSet);
                // Sorting is needed because the lookup above takes the last entry as the batch's
                // upper bound and First as the earliest match.
                RecurrenceSet.Sort();
            }
        }

        return null;
    }

    /// <summary>
    /// Builds one batch: the reference date for the current iteration, expanded and filtered by the
    /// rule parts and cut at Until, then advances the iteration. Returns an empty sequence once the
    /// reference date is past Until.
    /// </summary>
    private IEnumerable<DateTimeOffset> FindNextCandidates()
    {
        _referenceDate = ApplyFrequency();
        if (_pattern.Until != null && _referenceDate > _pattern.Until.AsUtc)
        {
            return Enumerable.Empty<DateTimeOffset>();
        }

        List<DateTimeOffset> candidates = ApplyByxxxRuleParts(_referenceDate);
        candidates = ApplyUntil(candidates);
        // The iteration must advance after the reference date is used, since ApplyFrequency and
        // GetNextIteration both read _referenceDate and _iteration.
        _iteration = GetNextIteration();

        return candidates;
    }

    /// <summary>
    /// Picks the next iteration by projecting the reference date forward to the earliest instant
    /// the BYxxx limits allow and counting how many whole intervals lie before it. For example,
    /// with Daily interval 2, a reference of 1 Jan 2024 10:00 and an earliest limited candidate of
    /// 1 Mar 2024 00:00, the gap is 59.58 days, floor(59.58 / 2) = 29, so the iteration grows by 29
    /// and the next reference is 28 Feb 10:00, still on or before the match.
    /// </summary>
    private int GetNextIteration()
    {
        // Frequencies that compare below Daily step one interval at a time, without projection.
        if (_pattern.Frequency < FrequencyType.Daily)
        {
            return _iteration + 1;
        }

        List<DateTimeOffset> candidates = new List<DateTimeOffset>();
        candidates.Add(_referenceDate);

        // A reset flag is true when no rule constrains that field, so once a coarser field moves,
        // the finer one falls back to its lowest value and gives the earliest instant.
        bool resetSecond = false;
        bool resetMinute = false;
        bool resetHour = false;
        bool resetDay = false;

        if (_pattern.Frequency >= FrequencyType.Secondly)
        {
            resetSecond = _pattern.BySecond.Count == 0;
            candidates = LimitSecond(candidates);
        }

        if (_pattern.Frequency >= FrequencyType.Minutely)
        {
            resetMinute = _pattern.ByMinute.Count == 0;
            candidates = LimitMinute(candidates, resetSecond);
        }

        if (_pattern.Frequency >= FrequencyType.Hourly)
        {
            resetHour = _pattern.ByHour.Count == 0;
            candidates = LimitHour(candidates, resetSecond, resetMinute);
        }

        if (_pattern.Frequency >= FrequencyType.Daily)
        {
            resetDay = _pattern.ByDay.Count == 0 &&
                       _pattern.ByMonthDay.Count == 0 &&
                       _pattern.ByYearDay.Count == 0;
            candidates = LimitDay(candidates, resetSecond, resetMinute, resetHour);
        }

        // The projection runs from seconds up to months, and each step may move the date forward
        // into a coarser unit.
        candidates = LimitMonth(candidates, resetSecond, resetMinute, resetHour, resetDay);

        // Frequencies without a case in the switch keep the current value here and get the minimum
        // step below.
        int nextIteration = _iteration;
        if (candidates.Count > 0)
        {
            candidates.Sort();
            // The earliest projected candidate sets the jump; Floor keeps the next reference date
            // on or before it.
            TimeSpan difference = candidates[0] - _referenceDate;

            switch (_pattern.Frequency)
            {
                case FrequencyType.Secondly:
                    nextIteration += (int)Math.Floor(difference.TotalSeconds / _pattern.Interval);
                    break;
                case FrequencyType.Minutely:
                    nextIteration += (int)Math.Floor(difference.TotalMinutes / _pattern.Interval);
                    break;
                case FrequencyType.Hourly:
                    nextIteration += (int)Math.Floor(difference.TotalHours / _pattern.Interval);
                    break;
                case FrequencyType.Daily:
                    nextIteration += (int)Math.Floor(difference.TotalDays / _pattern.Interval);
                    break;
            }
        }

        // Guarantees progress: a zero or negative jump still moves one interval, so the loop in
        // GetTimeAfter cannot reuse a reference date.
        if (nextIteration <= _iteration)
        {
            nextIteration = _iteration + 1;
        }

        return nextIteration;
    }

    /// <summary>
    /// Drops candidates later than Until in UTC; with no Until, the list is returned unchanged.
    /// </summary>
    private List<DateTimeOffset> ApplyUntil(List<DateTimeOffset> candidates)
    {
        return _pattern.Until == null
            ? candidates
            : candidates.Where(c => c <= _pattern.Until.AsUtc).ToList();
    }

    /// <summary>
    /// Computes the reference date as the start date plus iteration × interval units, always from
    /// _startDate and not from the last reference. That keeps month and year steps from drifting:
    /// from 31 Jan, AddMonths(1) gives the end of February while AddMonths(2) still gives 31 Mar.
    /// Weekly adds weeks to the local DateTime and reattaches the start's offset.
    /// </summary>
    private DateTimeOffset ApplyFrequency()
    {
        Dictionary<FrequencyType, Func<double, DateTimeOffset>> funcs = new Dictionary<FrequencyType, Func<double, DateTimeOffset>>
        {
            { FrequencyType.Secondly, _startDate.AddSeconds },
            { FrequencyType.Minutely, _startDate.AddMinutes },
            { FrequencyType.Hourly, _startDate.AddHours },
            { FrequencyType.Daily, _startDate.AddDays },
            {
                FrequencyType.Weekly,
                (offset) => new DateTimeOffset(
                    CultureInfo.InvariantCulture.Calendar.AddWeeks(_startDate.DateTime, (int)offset),
                    _startDate.Offset)
            },
            { FrequencyType.Monthly, (offset) => _startDate.AddMonths((int)offset) },
            { FrequencyType.Yearly, (offset) => _startDate.AddYears((int)offset) },
        };

        // Iteration zero returns the start date before the frequency is looked up, so an unknown
        // frequency only throws from the first step onward.
        if (_iteration == 0)
        {
            return _startDate;
        }

        if (funcs.ContainsKey(_pattern.Frequency))
        {
            // An interval of zero or less is treated as 1.
            var interval = _pattern.Interval > 0 ? _pattern.Interval : 1;
            var offset = _iteration * interval;
            return funcs[_pattern.Frequency](offset);
        }

        throw new ArgumentException($"Unknown frequency type: {_pattern.Frequency}");
    }

    /// <summary>
    /// Turns one reference date into its candidate set, applying the parts in the order BYMONTH,
    /// BYWEEKNO, BYYEARDAY, BYMONTHDAY, BYDAY, BYHOUR, BYMINUTE, BYSECOND. Each part either expands
    /// every candidate into several or filters the list, depending on the frequency.
    /// </summary>
    private List<DateTimeOffset> ApplyByxxxRuleParts(DateTimeOffset date)
    {
        List<DateTimeOffset> candidates = new List<DateTimeOffset>();
        candidates.Add(date);

        if (_pattern.ByMonth.Count > 0)
        {
            candidates = this.ApplyByMonthRulePart(candidates);
        }

        if (_pattern.ByWeekNo.Count > 0)
        {
            candidates = this.ApplyByWeekNoRulePart(candidates);
        }

        if (_pattern.ByYearDay.Count > 0)
        {
            candidates = this.ApplyByYearDayRulePart(candidates);
        }

        if (_pattern.ByMonthDay.Count > 0)
        {
            candidates = this.ApplyByMonthDayRulePart(candidates);
        }

        if (_pattern.ByDay.Count > 0)
        {
            candidates = this.ApplyByDayRulePart(candidates);
        }

        if (_pattern.ByHour.Count > 0)
        {
            candidates = this.ApplyByHourRulePart(candidates);
        }

        if (_pattern.ByMinute.Count > 0)
        {
            candidates = this.ApplyByMinuteRulePart(candidates);
        }

        if (_pattern.BySecond.Count > 0)
        {
            candidates = this.ApplyBySecondRulePart(candidates);
        }

        // BYSETPOS picks by position, so the set must be sorted first; for example, -1 means the
        // latest candidate of this batch.
        candidates.Sort();

        if (_pattern.BySetPosition.Count > 0)
        {
            candidates = this.ApplyBySetPosRulePart(candidates);
        }

        if (candidates.Count > 0)
        {
            // Expansion can reach back before the start date, such as earlier weekdays in the
            // start week, so those candidates are dropped.
            candidates = candidates.Where(d => d >= _startDate).ToList();
        }

        return candidates;
    }

    /// <summary>
    /// For Minutely and coarser frequencies, each candidate is expanded to every listed second
    /// within its own minute; e.g. 10:00:30 with seconds 0 and 45 gives 10:00:00 and 10:00:45. For
    /// other frequencies the list is only filtered by second.
    /// </summary>
    private List<DateTimeOffset> ApplyBySecondRulePart(List<DateTimeOffset> candidates)
    {
        if (_pattern.Frequency >= FrequencyType.Minutely)
        {
            // THIS IS THE SLOW WAY
            List<DateTimeOffset> results = new List<DateTimeOffset>();
            foreach (DateTimeOffset candidate in candidates)
            {
                foreach (int second in _pattern.BySecond)
                {
                    results.Add(candidate.AddSeconds(second - candidate.Second));
                }
            }

            return results;
        }

        return candidates.Where(c => _pattern.BySecond.Contains(c.Second)).ToList();
    }

    /// <summary>
    /// Same expand-or-filter split as seconds: Hourly and coarser expand each candidate within its
    /// hour, others filter by minute.
    /// </summary>
    private List<DateTimeOffset> ApplyByMinuteRulePart(List<DateTimeOffset> candidates)
    {
        if (_pattern.Frequency >= FrequencyType.Hourly)
        {
            // THIS IS THE SLOW WAY
            List<DateTimeOffset> results = new List<DateTimeOffset>();
            foreach (DateTimeOffset candidate in candidates)
            {
                foreach (int minute in _pattern.ByMinute)
                {
                    results.Add(candidate.AddMinutes(minute - candidate.Minute));
                }
            }

            return results;
        }

        return candidates.Where(c => _pattern.ByMinute.Contains(c.Minute)).ToList();
    }

    /// <summary>
    /// Daily and coarser expand each candidate to every listed hour of its day; others filter by
    /// hour.
    /// </summary>
    private List<DateTimeOffset> ApplyByHourRulePart(List<DateTimeOffset> candidates)
    {
        if (_pattern.Frequency >= FrequencyType.Daily)
        {
            // THIS IS THE SLOW WAY
            List<DateTimeOffset> results = new List<DateTimeOffset>();
            foreach (DateTimeOffset candidate in candidates)
            {
                foreach (int hour in _pattern.ByHour)
                {
                    results.Add(candidate.AddHours(hour - candidate.Hour));
                }
            }

            return results;
        }

        return candidates.Where(c => _pattern.ByHour.Contains(c.Hour)).ToList();
    }

    /// <summary>
    /// Chooses how BYDAY applies: expand within the week, expand within the month with an optional
    /// nth occurrence, expand within the year with an optional nth occurrence, or, in every other
    /// case, filter by weekday.
    /// </summary>
    private List<DateTimeOffset> ApplyByDayRulePart(List<DateTimeOffset> candidates)
    {
        bool isByWeekWithoutDay = _pattern.Frequency == FrequencyType.Yearly
                                  && _pattern.ByMonthDay.IsEmpty()
                                  && _pattern.ByYearDay.IsEmpty()
                                  && !_pattern.ByWeekNo.IsEmpty();
        bool isByMonthWithOffset = _pattern.Frequency == FrequencyType.Monthly && _pattern.ByMonthDay.IsEmpty();

        if (_pattern.Frequency == FrequencyType.Weekly || isByWeekWithoutDay)
        {
            // THIS IS THE SLOW WAY
            List<DateTimeOffset> results = new List<DateTimeOffset>();
            foreach (DateTimeOffset candidate in candidates)
            {
                foreach (WeekDay byDay in _pattern.ByDay)
                {
                    // DayOfWeek counts from Sunday as 0, so the shift stays inside the
                    // Sunday-to-Saturday week of the candidate; e.g. a Wednesday (3) with BYDAY=MO
                    // (1) moves back 2 days. Offsets such as 2MO are ignored in this branch.
                    results.Add(candidate.AddDays((int)byDay.DayOfWeek - (int)candidate.DayOfWeek));
                }
            }

            return results;
        }
        else if (isByMonthWithOffset)
        {
            // THIS IS THE EVEN SLOWER WAY
            List<DateTimeOffset> results = new List<DateTimeOffset>();
            foreach (DateTimeOffset dt in candidates)
            {
                foreach (WeekDay byDay in _pattern.ByDay)
                {
                    List<DateTimeOffset> dates = GetDaysInMonthByWeekday(byDay.DayOfWeek, dt);
                    // A missing offset becomes int.MinValue, which ApplyByDayOffset reads as "all
                    // matching weekdays of the month".
                    results.AddRange(ApplyByDayOffset(dates, byDay.Offset ?? int.MinValue));
                }
            }

            return results;
        }
        else if (_pattern.Frequency == FrequencyType.Yearly
                 && _pattern.ByMonthDay.IsEmpty()
                 && _pattern.ByYearDay.IsEmpty())
        {
            // THIS IS THE EVEN SLOWER WAY
            List<DateTimeOffset> results = new List<DateTimeOffset>();
            foreach (DateTimeOffset dt in candidates)
            {
                foreach (WeekDay byDay in _pattern.ByDay)
                {
                    // The year branch is reached only without BYWEEKNO, and the offset counts
                    // across the whole year, so -1FR gives the year's last Friday.
                    List<DateTimeOffset> dates = GetDaysInYearByWeekday(byDay.DayOfWeek, dt);
                    results.AddRange(ApplyByDayOffset(dates, byDay.Offset ?? int.MinValue));
                }
            }

            return results;
        }

        // Only the weekday is compared here, so offsets are ignored.
        return candidates.Where(c => _pattern.ByDay.Exists(p => p.DayOfWeek == c.DayOfWeek)).ToList();
    }

    /// <summary>
    /// Picks the nth date from an ordered list of matching weekdays. For four Mondays, 2 gives
    /// index 1, -1 gives index 3 (the last), 5 or -5 give nothing, and int.MinValue returns the
    /// whole list.
    /// </summary>
    private IEnumerable<DateTimeOffset> ApplyByDayOffset(List<DateTimeOffset> dates, int occurrence)
    {
        if (occurrence > 0 && occurrence <= dates.Count)
        {
            return new List<DateTimeOffset> { dates[occurrence - 1] };
        }
        else if (occurrence < 0 && occurrence >= -dates.Count)
        {
            return new List<DateTimeOffset> { dates[dates.Count + occurrence] };
        }
        else if (occurrence == Int32.MinValue)
        {
            return dates;
        }

        return Enumerable.Empty<DateTimeOffset>();
    }

    /// <summary>
    /// Yearly and Monthly expand each candidate to the listed days of its own month: negatives
    /// count from the month's end, and days past the month's length are dropped. For February 2023,
    /// -1 becomes 28 + (-1) + 1 = 28 and 30 is dropped. Other frequencies keep candidates whose day
    /// matches.
    /// </summary>
    private List<DateTimeOffset> ApplyByMonthDayRulePart(List<DateTimeOffset> candidates)
    {
        if (_pattern.Frequency == FrequencyType.Yearly || _pattern.Frequency == FrequencyType.Monthly)
        {
            // THIS IS THE SLOW WAY
            return candidates.SelectMany((date) =>
                NormalizeNegativeRuleOffsets(_pattern.ByMonthDay, RuleType.ByMonthDay, date)
                    .Where((offset) => offset <= GetDaysCountForMonth(date))
                    .Select((offset) => GetDateBasedOnOffsetRule(offset, RuleType.ByMonthDay, date))).ToList();
        }

        return candidates.Where(c => NormalizeNegativeRuleOffsets(_pattern.ByMonthDay, RuleType.ByMonthDay, c)
            .Any(i => c.Day == i)).ToList();
    }

    /// <summary>
    /// Yearly expands each candidate to the listed days of its year; unlike month days, no length
    /// check is done here. Other frequencies filter by DayOfYear after negative values are resolved
    /// against that candidate's year.
    /// </summary>
    private List<DateTimeOffset> ApplyByYearDayRulePart(List<DateTimeOffset> candidates)
    {
        if (_pattern.Frequency == FrequencyType.Yearly)
        {
            // THIS IS THE SLOW WAY
            return candidates.SelectMany((date) =>
                NormalizeNegativeRuleOffsets(_pattern.ByYearDay, RuleType.ByYearDay, date)
                    .Select((offset) => GetDateBasedOnOffsetRule(offset, RuleType.ByYearDay, date))).ToList();
        }

        return candidates.Where(c => NormalizeNegativeRuleOffsets(_pattern.ByYearDay, RuleType.ByYearDay, c)
            .Any(i => c.DayOfYear == i)).ToList();
    }

    /// <summary>
    /// BYWEEKNO always expands, whatever the frequency: each week number, with negatives resolved
    /// against the year's week count, moves the candidate by whole weeks.
    /// </summary>
    private List<DateTimeOffset> ApplyByWeekNoRulePart(List<DateTimeOffset> candidates)
    {
        return candidates.SelectMany((date) =>
            NormalizeNegativeRuleOffsets(_pattern.ByWeekNo, RuleType.ByWeekNo, date)
                .Select((offset) => GetDateBasedOnOffsetRule(offset, RuleType.ByWeekNo, date))).ToList();
    }

    /// <summary>
    /// Yearly moves each candidate to every listed month, keeping the other fields; other
    /// frequencies filter by month.
    /// </summary>
    private List<DateTimeOffset> ApplyByMonthRulePart(List<DateTimeOffset> candidates)
    {
        if (_pattern.Frequency == FrequencyType.Yearly)
        {
            // THIS IS THE SLOW WAY
            List<DateTimeOffset> results = new List<DateTimeOffset>();
            foreach (DateTimeOffset candidate in candidates)
            {
                foreach (int month in _pattern.ByMonth)
                {
                    results.Add(candidate.AddMonths(month - candidate.Month));
                }
            }

            return results;
        }

        return candidates.Where(c => _pattern.ByMonth.Contains(c.Month)).ToList();
    }

    /// <summary>
    /// Positions are 1-based from the start and negative from the end; each out-of-range position
    /// adds nothing. Results follow the order of BySetPosition, not the order of the dates.
    /// </summary>
    private List<DateTimeOffset> ApplyBySetPosRulePart(List<DateTimeOffset> candidates)
    {
        List<DateTimeOffset> results = new List<DateTimeOffset>();
        foreach (int pos in _pattern.BySetPosition)
        {
            if (pos > 0 && pos <= candidates.Count)
            {
                results.Add(candidates[pos - 1]);
                continue;
            }

            if (pos < 0 && pos >= -candidates.Count)
            {
                results.Add(candidates[candidates.Count + pos]);
            }
        }

        return results;
    }

    /// <summary>
    /// Moves referenceDate so that the chosen unit equals ruleOffset, keeping the time of day: the
    /// difference between the target and the current value is added in days, or in weeks for
    /// BYWEEKNO. E.g. year day 100 from day 40 adds 60 days.
    /// </summary>
    private DateTimeOffset GetDateBasedOnOffsetRule(int ruleOffset, RuleType ruleType, DateTimeOffset referenceDate)
    {
        Dictionary<RuleType, Func<DateTimeOffset, int>> referenceRule = new Dictionary<RuleType, Func<DateTimeOffset, int>>
        {
            { RuleType.ByMonthDay, (offset) => offset.Day },
            {
                RuleType.ByWeekNo, (offset) => CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(offset.DateTime,
                    CalendarWeekRule.FirstFourDayWeek, _pattern.FirstDayOfWeek)
            },
            { RuleType.ByYearDay, (offset) => offset.DayOfYear },
        };

        Dictionary<RuleType, Func<DateTimeOffset, int, DateTimeOffset>> func = new Dictionary<RuleType, Func<DateTimeOffset, int, DateTimeOffset>>
        {
            { RuleType.ByMonthDay, (reference, offset) => reference.AddDays(offset) },
            {
                RuleType.ByWeekNo, (reference, offset) => new DateTimeOffset(
                    CultureInfo.InvariantCulture.Calendar.AddWeeks(referenceDate.DateTime, offset), reference.Offset)
            },
            { RuleType.ByYearDay, (reference, offset) => reference.AddDays(offset) },
        };

        int difference = ruleOffset - referenceRule[ruleType](referenceDate);

        return func[ruleType](referenceDate, difference);
    }

    /// <summary>
    /// Lazily turns a negative offset n into max + n + 1, where max is the month length, the week
    /// count or the year length of referenceDate; -1 in a 31-day month gives 31 and -2 in a 366-day
    /// year gives 365. Zero and positive values pass unchanged.
    /// </summary>
    private IEnumerable<int> NormalizeNegativeRuleOffsets(IEnumerable<int> offsets, RuleType ruleType, DateTimeOffset referenceDate)
    {
        Dictionary<RuleType, Func<DateTimeOffset, int>> maxNumberFunctions = new Dictionary<RuleType, Func<DateTimeOffset, int>>
        {
            { RuleType.ByMonthDay, GetDaysCountForMonth },
            { RuleType.ByWeekNo, (offset) => GetWeeksCountForYear(offset, _pattern.FirstDayOfWeek) },
            { RuleType.ByYearDay, GetDaysCountForYear },
        };

        foreach (int offset in offsets)
        {
            yield return offset >= 0
                ? offset
                : maxNumberFunctions[ruleType](referenceDate) + offset + 1;
        }
    }

    /// <summary>
    /// Returns the week number of 28 December. Under the first-four-day rule, the week holding that
    /// date is the last week with at least four days in the year, whatever the first day of week,
    /// so its number is the week count.
    /// </summary>
    private int GetWeeksCountForYear(DateTimeOffset dt, DayOfWeek firstDayOfWeek)
    {
        return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(
            new DateTime(dt.Year, 12, 28, dt.Hour, dt.Minute, dt.Second),
            CalendarWeekRule.FirstFourDayWeek, firstDayOfWeek);
    }

    private int GetDaysCountForYear(DateTimeOffset dt)
    {
        return CultureInfo.InvariantCulture.Calendar.GetDaysInYear(dt.Year);
    }

    /// <summary>
    /// Collects every day of referenceDate's month that falls on weekDay, in order from day 1 up,
    /// which is the order ApplyByDayOffset indexes.
    /// </summary>
    private List<DateTimeOffset> GetDaysInMonthByWeekday(DayOfWeek weekDay, DateTimeOffset referenceDate)
    {
        var result = new List<DateTimeOffset>();
        int daysCount = GetDaysCountForMonth(referenceDate);

        for (int day = 1; day <= daysCount; day++)
        {
            DateTimeOffset date = referenceDate.SetDay(day);
            if (date.DayOfWeek == weekDay)
            {
                result.Add(date);
            }
        }

        return result;
    }

    /// <summary>
    /// Joins the monthly lists for January through December, so the result is ordered through the
    /// year.
    /// </summary>
    private List<DateTimeOffset> GetDaysInYearByWeekday(DayOfWeek weekDay, DateTimeOffset referenceDate)
    {
        var result = new List<DateTimeOffset>();

        for (int month = 1; month <= 12; month++)
        {
            result.AddRange(GetDaysInMonthByWeekday(weekDay, referenceDate.SetMonth(month)));
        }

        return result;
    }

    private int GetDaysCountForMonth(DateTimeOffset dt)
    {
        return DateTime.DaysInMonth(dt.Year, dt.Month);
    }

    //defaults
    private List<DateTimeOffset> LimitSecond(List<DateTimeOffset> dates)
    {
        // Without BYSECOND, the dates pass unchanged. Otherwise, for each listed second, every
        // date moves to the earliest time at or after it with that second, adding a minute when
        // the second has already passed; e.g. 10:00:50 with second 10 becomes 10:01:10.
        if (_pattern.BySecond.Count == 0)
        {
            return dates;
        }

        var result = new List<DateTimeOffset>();
        foreach (int second in _pattern.BySecond)
        {
            foreach (DateTimeOffset d in dates)
            {
                DateTimeOffset newDate = d;

                if (d.Second > second)
                {
                    newDate = d.AddMinutes(1);
                }

                result.Add(newDate.SetSecond(second));
            }
        }

        return result;
    }

    //defaults: SECOND
    private List<DateTimeOffset> LimitMinute(List<DateTimeOffset> dates, bool resetSecond)
    {
        // Moves each date to the listed minute, adding an hour when that minute has passed.
        // Seconds reset to 0 only when BYSECOND is empty and the minute changed, giving the
        // earliest instant in the new minute.
        if (_pattern.ByMinute.Count == 0)
        {
            return dates;
        }

        var result = new List<DateTimeOffset>();
        foreach (int minute in _pattern.ByMinute)
        {
            foreach (DateTimeOffset d in dates)
            {
                DateTimeOffset newDate = d;

                if (d.Minute > minute)
                {
                    newDate = d.AddHours(1);
                }

                if (newDate.Minute != minute)
                {
                    newDate = newDate.SetMinute(minute);

                    if (resetSecond)
                    {
                        newDate = newDate.SetSecond(0);
                    }
                }

                result.Add(newDate);
            }
        }

        return result;
    }

    // defaults: SECOND, MINUTE
    private List<DateTimeOffset> LimitHour(List<DateTimeOffset> dates, bool resetSecond, bool resetMinute)
    {
        // Moves each date to the listed hour, adding a day when that hour has passed, and resets
        // unconstrained minutes and seconds only when the hour changed.
        if (_pattern.ByHour.Count == 0)
        {
            return dates;
        }

        var result = new List<DateTimeOffset>();
        foreach (int hour in _pattern.ByHour)
        {
            foreach (DateTimeOffset d in dates)
            {
                DateTimeOffset newDate = d;

                if (d.Hour > hour)
                {
                    newDate = d.AddDays(1);
                }

                if (newDate.Hour != hour)
                {
                    newDate = newDate.SetHour(hour);

                    if (resetSecond)
                    {
                        newDate = newDate.SetSecond(0);
                    }

                    if (resetMinute)
                    {
                        newDate = newDate.SetMinute(0);
                    }
                }

                result.Add(newDate);
            }
        }

        return result;
    }

    //defaults: SECOND, MINUTE, HOUR
    private List<DateTimeOffset> LimitDay(List<DateTimeOffset> dates, bool resetSecond, bool resetMinute,
        bool resetHour)
    {
        // Only one day rule is projected, in priority order: year days, then month days, then
        // weekdays; with none, the dates pass unchanged.
        var result = new List<DateTimeOffset>();

        if (_pattern.ByYearDay.Count > 0)
        {
            foreach (DateTimeOffset date in dates)
            {
                foreach (int yearDay in NormalizeNegativeRuleOffsets(_pattern.ByYearDay, RuleType.ByYearDay, date))
                {
                    DateTimeOffset newDate = date;

                    if (newDate.DayOfYear > yearDay)
                    {
                        newDate = newDate.AddYears(1);
                    }

                    int maxDaysCount = GetDaysCountForYear(date);
                    // Advances whole years until the year is long enough for the target day, so
                    // day 366 lands in a leap year.
                    while (yearDay > maxDaysCount)
                    {
                        newDate = newDate.AddYears(1);
                        maxDaysCount = GetDaysCountForYear(newDate);
                    }

                    newDate = newDate.SetDayOfYear(yearDay);

                    if (resetSecond)
                    {
                        newDate = newDate.SetSecond(0);
                    }

                    if (resetMinute)
                    {
                        newDate = newDate.SetMinute(0);
                    }

                    if (resetHour)
                    {
                        newDate = newDate.SetHour(0);
                    }

                    result.Add(newDate);
                }
            }
        }
        else if (_pattern.ByMonthDay.Count > 0)
        {
            foreach (DateTimeOffset date in dates)
            {
                foreach (int monthDay in NormalizeNegativeRuleOffsets(_pattern.ByMonthDay, RuleType.ByMonthDay, date))
                {
                    DateTimeOffset newDate = date;

                    if (newDate.Day > monthDay)
                    {
                        newDate = newDate.AddMonths(1);
                    }

                    int maxDaysCount = DateTime.DaysInMonth(newDate.Year, newDate.Month);
                    // Skips months that are too short; e.g. 5 Apr with day 31: April has 30 days,
                    // so the date moves to 5 May, then to 31 May.
                    while (monthDay > maxDaysCount)
                    {
                        newDate = newDate.AddMonths(1);
                        maxDaysCount = DateTime.DaysInMonth(newDate.Year, newDate.Month);
                    }

                    newDate = newDate.SetDay(monthDay);

                    if (resetSecond)
                    {
                        newDate = newDate.SetSecond(0);
                    }

                    if (resetMinute)
                    {
                        newDate = newDate.SetMinute(0);
                    }

                    if (resetHour)
                    {
                        newDate = newDate.SetHour(0);
                    }

                    result.Add(newDate);
                }
            }
        }
        else if (_pattern.ByDay.Count > 0)
        {
            foreach (WeekDay byDay in _pattern.ByDay)
            {
                foreach (DateTimeOffset date in dates)
                {
                    DateTimeOffset newDate = date;
                    DayOfWeek desiredDay = byDay.DayOfWeek;

                    // Moves to the next week when the desired weekday is already past; e.g. Friday
                    // (5) to Monday (1) adds 7, then -4, giving the following Monday. Offsets on
                    // BYDAY are not used here.
                    if (newDate.DayOfWeek > desiredDay)
                    {
                        newDate = newDate.AddDays(7);
                    }

                    if (newDate.DayOfWeek != desiredDay)
                    {
                        newDate = newDate.AddDays((int)desiredDay - (int)newDate.DayOfWeek);

                        if (resetSecond)
                        {
                            newDate = newDate.SetSecond(0);
                        }

                        if (resetMinute)
                        {
                            newDate = newDate.SetMinute(0);
                        }

                        if (resetHour)
                        {
                            newDate = newDate.SetHour(0);
                        }
                    }

                    result.Add(newDate);
                }
            }
        }
        else
        {
            return dates;
        }

        return result;
    }

    /// <summary>
    /// Moves each date to every listed month, adding a year when that month has passed. When the
    /// month changes, the unconstrained finer fields are reset, including the day, which goes to 1
    /// when no day rule is set, so the result is the earliest instant of that month.
    /// </summary>
    private List<DateTimeOffset> LimitMonth(List<DateTimeOffset> dates, bool resetSecond, bool resetMinute,
        bool resetHour, bool resetDay)
    {
        if (_pattern.ByMonth.Count == 0)
        {
            return dates;
        }

        var result = new List<DateTimeOffset>();
        foreach (int month in _pattern.ByMonth)
        {
            foreach (DateTimeOffset d in dates)
            {
                DateTimeOffset newDate = d;

                if (newDate.Month > month)
                {
                    newDate = newDate.AddYears(1);
                }

                if (newDate.Month != month)
                {
                    newDate = newDate.SetMonth(month);

                    if (resetSecond)
                    {
                        newDate = newDate.SetSecond(0);
                    }

                    if (resetMinute)
                    {
                        newDate = newDate.SetMinute(0);
                    }

                    if (resetHour)
                    {
                        newDate = newDate.SetHour(0);
                    }

                    if (resetDay)
                    {
                        newDate = newDate.SetDay(1);
                    }
                }

                result.Add(newDate);
            }
        }

        return result;
    }

    /// <summary>
    /// Selects which unit an offset rule is measured in, for the lookup tables in
    /// GetDateBasedOnOffsetRule and NormalizeNegativeRuleOffsets.
    /// </summary>
    private enum RuleType
    {
        ByDay,
        ByWeekNo,
        ByMonthDay,
        ByYearDay
    }
}
