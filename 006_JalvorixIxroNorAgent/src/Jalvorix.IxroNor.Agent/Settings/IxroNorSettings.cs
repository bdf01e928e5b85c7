namespace Jalvorix.IxroNor.Agent.Settings;

/// <summary>
/// The "IxroNor" section; the service URL itself comes from the registry or the setup dialog.
/// </summary>
public class IxroNorSettings
{
}
