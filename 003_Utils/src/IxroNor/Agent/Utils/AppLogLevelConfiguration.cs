/*
 * Holds the one shared, mutable minimum log level, which starts at Information.
 */
using Serilog.Core;
using Serilog.Events;

namespace Jalvorix.IxroNor.Agent.Utils;

public static class AppLogLevelConfiguration
{
    /// <summary>
    /// Logging in AddUtils is bound to this switch, so changing its MinimumLevel filters logs at
    /// runtime.
    /// </summary>
    public static LoggingLevelSwitch LevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
}
