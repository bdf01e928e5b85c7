namespace Jalvorix.IxroNor.Agent.Model;

/// <summary>
///     The problem category the incident window shows (a problem's CategoryId).
/// </summary>
public enum Category
{
    SecurityIssues = 1,
    EVChargers = 2
}
