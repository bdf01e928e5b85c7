/*
 * Event naming an entity type to subscribe to for changes.
 */
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public class DatabaseChangesSubscribeEvent : SignalREventBase
{
    public string EntityType { get; set; }
}
