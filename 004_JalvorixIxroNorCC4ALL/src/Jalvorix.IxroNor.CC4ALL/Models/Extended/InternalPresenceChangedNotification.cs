/*
 * Carries a presence change: whether a client is attached, the reason, the new extended presence,
 * and last handled times keyed by string.
 */
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
[LogFilterEnabled]
public class InternalPresenceChangedNotification
{
    public bool HasClient { get; set; }
    public IDictionary<string, DateTime> LastHandledTimes { get; set; }
    [Log(LogEventLevel.Information)]
    public string Reason { get; set; }
    [Log(LogEventLevel.Information)]
    public PresenceDtoExtended Presence { get; set; }
}
