/*
 * Pairs a boolean request event with a result event carrying a success flag, a message and a
 * MaintenanceMode flag.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events
{
    public class SetMaintenanceModeEvent : PubSubEvent<bool>
    {
    }

    public class SetMaintenanceModeResultEvent : PubSubEvent<(bool Success, string Message, bool MaintenanceMode)>
    {
    }
}
