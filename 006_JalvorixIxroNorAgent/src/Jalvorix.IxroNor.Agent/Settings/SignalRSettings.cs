namespace Jalvorix.IxroNor.Agent.Settings;

public class SignalRSettings
{
    public string HubName { get; set; } = string.Empty;
}
