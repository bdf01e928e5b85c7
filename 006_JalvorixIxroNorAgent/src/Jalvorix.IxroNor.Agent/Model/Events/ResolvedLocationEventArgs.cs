/*
 * Plain argument class bundling Lot, Lane, Call and Station. Each is tagged with the project's Log
 * attribute at Information level, and the class carries LogFilterEnabled.
 */
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.Agent.Model.Events;

[LogFilterEnabled]
public class ResolvedLocationEventArgs
{
    [Log(Serilog.Events.LogEventLevel.Information)]
    public Lot Lot { get; set; }
    [Log(Serilog.Events.LogEventLevel.Information)]
    public Lane Lane { get; set; }
    [Log(Serilog.Events.LogEventLevel.Information)]
    public Call Call { get; set; }

    [Log(Serilog.Events.LogEventLevel.Information)]
    public Station Station { get; set; }
}
