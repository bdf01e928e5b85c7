/*
 * Adds nothing to the base settings.
 */
namespace Jalvorix.IxroNor.Agent.Model.RevControl.Settings;

public class SkidataClientSettings : ClientSettingsBase
{
    
}
