/*
 * A concrete call record whose class attribute opts it into the level filter when Serilog
 * destructures it. Every property carries Log at Information, so all of them appear in Verbose,
 * Debug and Information events. In Warning, Error and Fatal events every property is removed,
 * which leaves an empty structure.
 */
using Jalvorix.IxroNor.Common.Logging;
using System;
using Serilog.Events;

namespace Jalvorix.IxroNor.Common.Models
{
    [LogFilterEnabled]
    public class CallInfo : ICallInfo
    {
        [Log(LogEventLevel.Information)]
        public CCType CallCenterType { get; set; }
        [Log(LogEventLevel.Information)]
        public string SessionId { get; set; }
        [Log(LogEventLevel.Information)]
        public string CallId { get; set; }
        [Log(LogEventLevel.Information)]
        public DateTime StartDate { get; set; }
        [Log(LogEventLevel.Information)]
        public DateTime MessageDate { get; set; }
        [Log(LogEventLevel.Information)]
        public string CallerUri { get; set; }
        [Log(LogEventLevel.Information)]
        public string CallerName { get; set; }
        [Log(LogEventLevel.Information)]
        public string CalleeUri { get; set; }
        [Log(LogEventLevel.Information)]
        public object OriginalSource { get; set; }
        [Log(LogEventLevel.Information)]
        public bool IsTransferred { get; set; }
    }
}
