namespace Jalvorix.IxroNor.Agent.Settings;

public class ConfluenceSettings
{
    public string? Url { get; set; }
}
