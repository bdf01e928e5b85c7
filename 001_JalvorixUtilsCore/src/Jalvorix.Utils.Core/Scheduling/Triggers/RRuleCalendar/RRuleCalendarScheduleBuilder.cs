using Quartz;
using Quartz.Spi;
using Ical.Net.DataTypes;

namespace Jalvorix.Utils.Core.Scheduling.Triggers.RRuleCalendar;

/// <summary>
///     RRule schedule builder.
///     RRuleCalendarScheduleBuilder rRuleCalendarScheduleBuilder = new RRuleCalendarScheduleBuilder("FREQ=DAILY");
///     <see href="https://icalevents.com/2642-standard-rrule-recurring-events-parameters/" />
///     Generate RRULE <see href="https://freetools.textmagic.com/rrule-generator" />
/// </summary>
public class RRuleCalendarScheduleBuilder : IScheduleBuilder
{
    private readonly RecurrencePattern _pattern;
    private readonly IEnumerable<DateTimeOffset> _exceptions;
    private readonly DateTimeOffset _start;

    /// <param name="pattern">An ical recurrence pattern.</param>
    public RRuleCalendarScheduleBuilder(RecurrencePattern pattern)
    {
        _pattern = pattern;
    }

    /// <param name="icalRecurrencePattern">An ical recurrence pattern.</param>
    public RRuleCalendarScheduleBuilder(string icalRecurrencePattern) : this(new RecurrencePattern(icalRecurrencePattern) {
    })
    {
    }

    /// <param name="icalRecurrencePattern">An ical recurrence pattern.</param>
    /// <param name="excpetions">RRule Exceptions (dates to skip)</param>
    /// <param name="start">UTC start date</param>
    public RRuleCalendarScheduleBuilder(string icalRecurrencePattern, IEnumerable<DateTimeOffset> excpetions, DateTimeOffset start) : this(icalRecurrencePattern)
    {
        _exceptions = excpetions;

        if (start == DateTimeOffset.MinValue)
        {
            start = DateTimeOffset.UtcNow;
        }

        _start = start;
    }

    /// <inheritdoc />
    public IMutableTrigger Build()
    {
        var start = _start == DateTimeOffset.MinValue ? DateTimeOffset.UtcNow : _start;

        return new RRuleCalendarTrigger(_pattern, _exceptions, start) {
            Name = "Default"
        };
    }
}
