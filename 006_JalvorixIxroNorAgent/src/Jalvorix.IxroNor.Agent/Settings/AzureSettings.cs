namespace Jalvorix.IxroNor.Agent.Settings;

public class AzureSettings
{
    public string ClientId { get; set; } = string.Empty;

    public string Instance { get; set; } = string.Empty;

    public string TenantId { get; set; } = string.Empty;

    public string? ProviderName { get; set; }

    public bool UseCache { get; set; }
}
