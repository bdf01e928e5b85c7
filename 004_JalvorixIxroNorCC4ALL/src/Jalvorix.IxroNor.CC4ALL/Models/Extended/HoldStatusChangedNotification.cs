/*
 * Reports a change in an agent's hold status as a bool, together with the tenant it belongs to.
 */
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
[LogFilterEnabled]
public class HoldStatusChangedNotification
{
	public string TenantId { get; set; }
	[Log(LogEventLevel.Information)]
	public string AgentUserId { get; set; }
	[Log(LogEventLevel.Information)]
	public bool Status { get; set; }
}
