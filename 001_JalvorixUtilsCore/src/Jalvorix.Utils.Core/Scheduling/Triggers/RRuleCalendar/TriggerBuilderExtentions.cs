/*
 * Adds a Quartz TriggerBuilder extension that schedules a trigger with an
 * RRuleCalendarScheduleBuilder built from a recurrence pattern, exception times and a start.
 */
using Quartz;

namespace Jalvorix.Utils.Core.Scheduling.Triggers.RRuleCalendar;

public static class TriggerBuilderExtentions
{
    public static TriggerBuilder WithRRuleCalendarSchedule(
        this TriggerBuilder triggerBuilder,
        string pattern, IEnumerable<DateTimeOffset> exceptions, DateTimeOffset start) 
        => triggerBuilder.WithSchedule(new RRuleCalendarScheduleBuilder(pattern, exceptions, start));
}
