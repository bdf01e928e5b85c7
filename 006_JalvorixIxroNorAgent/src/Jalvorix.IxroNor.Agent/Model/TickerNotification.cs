/*
 * Ticker notification entity with an optional location id, global, active and all-day flags,
 * display text, a recurrence rule string, and optional start and end times that carry offsets.
 */
using System;

namespace Jalvorix.IxroNor.Agent.Model;

public class TickerNotification : EntityBase
{
    public long? LocationId { get; set; }
    public bool IsGlobal { get; set; }
    public bool IsActive { get; set; }
    public bool IsAllDay { get; set; }
    public string? TextToDisplay { get; set; }
    public string? RecurrenceRule { get; set; }
    public DateTimeOffset? StartTime { get; set; }
    public DateTimeOffset? EndTime { get; set; }
}
