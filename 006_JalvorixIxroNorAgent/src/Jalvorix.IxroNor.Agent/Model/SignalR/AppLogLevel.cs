/*
 * Levels rise numerically from None at 0 to Fatal at 6.
 */
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public enum AppLogLevel
{
    None,
    Trace,
    Debug,
    Information,
    Warning,
    Error,
    Fatal
}
