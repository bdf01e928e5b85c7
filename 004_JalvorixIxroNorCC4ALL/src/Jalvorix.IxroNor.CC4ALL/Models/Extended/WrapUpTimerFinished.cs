/*
 * Reports that the wrap-up timer of a session has ended for an agent, with the availability and
 * activity to apply. Availability and Activity are strings, while PresenceType is an int.
 */
using Serilog.Events;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;


namespace Jalvorix.IxroNor.CC4All.Models.Extended
{
    [LogFilterEnabled]
    public class WrapUpTimerFinished
    {
        [Log(LogEventLevel.Information)]
        public string? SessionId { get; set; }

        [Log(LogEventLevel.Information)]
        public string? AgentUserId { get; set; }

        public string? TenantId { get; set; }

        [Log(LogEventLevel.Information)]
        public string? Availability { get; set; }

        public string? Activity { get; set; }

        /// <summary>
        /// A non-nullable int that defaults to zero when absent.
        /// </summary>
        [Log(LogEventLevel.Information)]
        public int PresenceType { get; set; }
    }
}
