namespace Jalvorix.IxroNor.Agent.Model;

/// <summary>
///     The help category of a location: problems, or EV chargers (compared with a problem's CategoryId).
/// </summary>
public enum HelpCategoryType : long
{
    Problems = 1,
    EVChargers = 2
}
