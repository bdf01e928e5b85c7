/*
 * Settings with a service URL and a numeric location id.
 */
namespace Jalvorix.IxroNor.Agent.Model.RevControl.Settings;

public class DataparkClientSettings : ClientSettingsBase
{
    public string? ServiceUrl { get; set; }
    public long LocationId { get; set; }
}
