/*
 * Adds a typed PresenceAvailability and an optional update time to PresenceDto; the class is
 * sealed, so nothing can derive from it.
 */
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
[LogFilterEnabled]
public sealed class PresenceDtoExtended : PresenceDto
{
    [Log(LogEventLevel.Information)]
    public PresenceAvailability PresenceType { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
