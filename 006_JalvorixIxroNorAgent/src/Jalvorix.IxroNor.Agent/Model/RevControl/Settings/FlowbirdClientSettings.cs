/*
 * Settings that add a price code string, which is null until assigned.
 */
namespace Jalvorix.IxroNor.Agent.Model.RevControl.Settings;

public class FlowbirdClientSettings : ClientSettingsBase
{
    public string SetPriceCode { get; set; }
}
