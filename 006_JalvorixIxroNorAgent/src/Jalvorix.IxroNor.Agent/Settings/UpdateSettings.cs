namespace Jalvorix.IxroNor.Agent.Settings;

public class UpdateSettings
{
    public bool IsUpdatesEnabled { get; set; }

    public string? UpdatesPath { get; set; }

    public int CheckUpdatesIntervalMinutes { get; set; }
}
