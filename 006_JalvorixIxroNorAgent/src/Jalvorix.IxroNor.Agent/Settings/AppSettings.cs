namespace Jalvorix.IxroNor.Agent.Settings;

public class AppSettings
{
    public int CheckAgentIsStartedMinutes { get; set; }

    public string TimeZone { get; set; } = string.Empty;
}
