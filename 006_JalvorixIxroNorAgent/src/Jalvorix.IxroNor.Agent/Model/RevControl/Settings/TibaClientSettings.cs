/*
 * Settings with a facility address and code, an auth user and key, a separate user name and
 * password, and integer terminal and provider ids that default to 0.
 */
namespace Jalvorix.IxroNor.Agent.Model.RevControl.Settings;

public class TibaClientSettings : ClientSettingsBase
{
    public string? FacilityIP { get; set; }   
    public string? AuthUser { get; set; }
    public string? AuthKey { get; set; }

    public string? UserName { get; set; }
    public string? UserPassword { get; set; }
    public int TerminalId { get; set; }
    public int ProviderId { get; set; }

    public string? FacilityCode { get; set; }
}
