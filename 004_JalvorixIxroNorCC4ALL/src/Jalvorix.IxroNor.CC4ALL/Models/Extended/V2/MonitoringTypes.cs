namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

//
// Summary:
//     This enumeration defines the list of possible types of monitoring a supervisor
//     can use for an agent.
public enum MonitoringTypes
{
    None = 0,
    Silent = 1,
    /// <summary>
    /// No member has the value 2, so a raw 2 converts to an unnamed MonitoringTypes value.
    /// </summary>
    BargeIn = 3,
    Ringing = 4
}
