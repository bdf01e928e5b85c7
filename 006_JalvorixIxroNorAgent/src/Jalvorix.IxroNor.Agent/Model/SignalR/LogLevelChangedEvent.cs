/*
 * Event carrying a new application log level.
 */
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public class LogLevelChangedEvent : SignalREventBase
{
    public AppLogLevel LogLevel { get; set; }
}
