namespace Jalvorix.IxroNor.Agent.Settings;

public class ParkonectSettings
{
    public string? Url { get; set; }
}
