/*
 * Identity of the signed-in user and their session. The class carries LogFilterEnabled, and every
 * property except ProfileUrl has an Information-level Log attribute; ProfileUrl alone has none.
 */
using System.Diagnostics.CodeAnalysis;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.Agent.Model
{
    [LogFilterEnabled]
    public class AuthInfo
    {
        [Log(Serilog.Events.LogEventLevel.Information)]
        public long UserId { get; set; }

        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? SessionId { get; set; }

        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? UserName { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? DisplayName { get; set; }
        public string? ProfileUrl { get; set; }
    }
}
