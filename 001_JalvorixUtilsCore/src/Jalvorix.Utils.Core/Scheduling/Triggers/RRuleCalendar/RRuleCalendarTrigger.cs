using Ical.Net.DataTypes;
using Quartz;
using Quartz.Impl.Triggers;

namespace Jalvorix.Utils.Core.Scheduling.Triggers.RRuleCalendar;

/// <summary>
///     Rrule trigger using <see cref="RecurrencePattern" />
/// </summary>
public class RRuleCalendarTrigger : AbstractTrigger
{
    private readonly RRuleEvaluator _evaluator;
    private readonly RecurrencePattern _pattern;
    private DateTimeOffset? _nextFireTime;
    private DateTimeOffset? _previousFireTime;
    private DateTimeOffset _startDate;
    private readonly DateTimeOffset _ruleStart;
    private int _timesFired;

    /// <summary>
    /// Instantiates and initializes the builder with a recurrence pattern.
    /// </summary>
    /// <param name="pattern">The iCal recurrence pattern to build from</param>
    public RRuleCalendarTrigger(RecurrencePattern pattern)
    {
        _pattern = pattern;
        RRuleExceptions = new List<DateTimeOffset>();
        _startDate = SystemTime.UtcNow();
        _evaluator = new RRuleEvaluator(pattern, _startDate);
    }

    /// <summary>
    /// Instantiates and initializes the builder with a recurrence pattern.
    /// </summary>
    /// <param name="pattern">The iCal recurrence pattern to build from</param>
    /// <param name="rruleExceptions">Exception dates to skip</param>
    /// <param name="start">Start date</param>
    public RRuleCalendarTrigger(RecurrencePattern pattern, IEnumerable<DateTimeOffset> rruleExceptions, DateTimeOffset start)
    {
        _pattern = pattern;
        RRuleExceptions = rruleExceptions ?? new List<DateTimeOffset>();
        _startDate = SystemTime.UtcNow();
        _ruleStart = start;
        _evaluator = new RRuleEvaluator(pattern, start);
    }

    /// <summary>
    /// Exceptions dates are dates that need to be skipped.
    /// </summary>
    public IEnumerable<DateTimeOffset> RRuleExceptions { get; set; }

    /// <inheritDoc />
    public override bool HasMillisecondPrecision { get; }

    /// <inheritdoc />
    public override DateTimeOffset? FinalFireTimeUtc
    {
        get
        {
            if (_pattern.Until != null)
            {
                return _pattern.Until.AsUtc;
            }

            return null;
        }
    }

    private bool IsCompleted => (_pattern.Count > 0 && _timesFired >= _pattern.Count) || !_nextFireTime.HasValue;

    /// <inheritdoc />
    public override IScheduleBuilder GetScheduleBuilder()
    {
        return new RRuleCalendarScheduleBuilder(_pattern.ToString(), RRuleExceptions, _ruleStart);
    }

    /// <inheritdoc />
    public override bool GetMayFireAgain()
    {
        return _nextFireTime.HasValue;
    }

    /// <inheritdoc />
    public override DateTimeOffset? GetNextFireTimeUtc()
    {
        return _nextFireTime;
    }

    /// <inheritdoc />
    public override DateTimeOffset? GetFireTimeAfter(DateTimeOffset? afterTime)
    {
        if (!afterTime.HasValue)
        {
            return null;
        }

        return _evaluator.GetTimeAfter(afterTime.Value);
    }

    /// <inheritdoc />
    public override void UpdateAfterMisfire(ICalendar cal)
    {
        // not implemented
    }

    /// <inheritdoc />
    public override void UpdateWithNewCalendar(ICalendar cal, TimeSpan misfireThreshold)
    {
        // not implemented
    }

    /// <inheritdoc />
    public override void SetNextFireTimeUtc(DateTimeOffset? nextFireTime)
    {
        _nextFireTime = nextFireTime;
    }

    /// <inheritdoc />
    public override void SetPreviousFireTimeUtc(DateTimeOffset? previousFireTime)
    {
        _previousFireTime = previousFireTime;
    }

    /// <inheritdoc />
    public override DateTimeOffset? GetPreviousFireTimeUtc()
    {
        return _previousFireTime;
    }

    /// <inheritdoc />
    public override void Triggered(ICalendar cal)
    {
        // set values for the previous fire time.
        SetPreviousFireTimeUtc(GetNextFireTimeUtc());

        // add one to the repetition count
        _timesFired++;

        // get the next fire time after a previous fire time to avoid an error.
        var fireTime = _evaluator.GetTimeAfter(_nextFireTime.Value);

        // set the next fire time.
        SetNextFireTimeUtc(IsCompleted ? null : GetNotExceptedNextFireTimeUtc(fireTime));
    }

    /// <inheritdoc />
    public override DateTimeOffset? ComputeFirstFireTimeUtc(ICalendar cal)
    {
        var fireTime = _evaluator.GetTimeAfter(_startDate.AddSeconds(-1));
        SetNextFireTimeUtc(GetNotExceptedNextFireTimeUtc(fireTime));

        return _nextFireTime;
    }

    /// <inheritdoc />
    public override ITrigger Clone()
    {
        return (RRuleCalendarTrigger)MemberwiseClone();
    }

    /// <inheritdoc />
    protected override bool ValidateMisfireInstruction(int misfireInstruction)
    {
        return true;
    }

    /// <summary>
    ///     Returns the first fire time from the candidate on that is not an exception date.
    /// </summary>
    private DateTimeOffset? GetNotExceptedNextFireTimeUtc(DateTimeOffset? candidate)
    {
        while (candidate.HasValue && RRuleExceptions.Contains(candidate.Value))
        {
            candidate = _evaluator.GetTimeAfter(candidate.Value);
        }

        return candidate;
    }
}
