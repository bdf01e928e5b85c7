/*
 * Implements IPresenceData with one user's availability and activity text, a numeric simplified
 * availability and an optional update time. Id, Availability and Activity are tagged for
 * Information-level logging.
 */
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
[LogFilterEnabled]
public class ExtendedPresenceData : IPresenceData
{
	[Log(LogEventLevel.Information)]
	public string Id { get; set; }
	[Log(LogEventLevel.Information)]
	public string Availability { get; set; }
	[Log(LogEventLevel.Information)]
	public string Activity { get; set; }
	public int SimplifiedAvailability { get; set; }
	public DateTime? UpdatedAt { get; set; }
}
