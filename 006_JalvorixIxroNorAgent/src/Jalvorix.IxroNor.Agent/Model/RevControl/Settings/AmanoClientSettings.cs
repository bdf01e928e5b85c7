/*
 * Settings for one revenue-control integration: a facility address and code, plus an auth user and
 * key.
 */
namespace Jalvorix.IxroNor.Agent.Model.RevControl.Settings;

public class AmanoClientSettings : ClientSettingsBase
{
    public string? FacilityIP { get; set; }   
    public string? AuthUser { get; set; }
    public string? AuthKey { get; set; }
    public string? FacilityCode { get; set; }
}
