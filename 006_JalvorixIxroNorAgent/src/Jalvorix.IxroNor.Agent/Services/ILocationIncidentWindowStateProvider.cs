namespace Jalvorix.IxroNor.Agent.Services;

/// <summary>
/// Service for providing state of LocationIncidentWindow
/// </summary>
public interface ILocationIncidentWindowStateProvider
{
    /// <summary>
    /// LocationIncidentWindow instance is opened
    /// </summary>
    bool IsOpened { get; set; }

    /// <summary>
    /// LocationIncidentWindow opening is enabled
    /// </summary>
    bool IsOpeningEnabled { get; set; }
}
