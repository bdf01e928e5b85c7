namespace Jalvorix.IxroNor.Agent.Model.Events;

/// <summary>
///     Published (as a PubSubEvent) when the incident window needs extra height for the call controls.
/// </summary>
public class ChangeLocationHeightEventArgument
{
    public double Height { get; set; }
}
