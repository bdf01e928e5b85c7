namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     A control hosting web content, shown as a tab's content and disposed with the incident window.
/// </summary>
public interface IBrowserUserControl : IDisposable
{
}
