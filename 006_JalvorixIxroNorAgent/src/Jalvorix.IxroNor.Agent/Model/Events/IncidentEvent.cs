/*
 * Defines an argument class that bundles a Call, a SaveIncidentRequest and an error message. All
 * three properties are tagged with the project's Log attribute at Information level, and the class
 * carries LogFilterEnabled.
 */
using Prism.Events;
using Jalvorix.IxroNor.Common.Logging;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.Model.Events;


[LogFilterEnabled]
public class IncidentEventArgs
{
    [Log(Serilog.Events.LogEventLevel.Information)]
    public Call Call { get; set; }
    [Log(Serilog.Events.LogEventLevel.Information)]
    public SaveIncidentRequest Incident { get; set; }
    [Log(Serilog.Events.LogEventLevel.Information)]
    public string ErrorMessage { get; set; }
}
