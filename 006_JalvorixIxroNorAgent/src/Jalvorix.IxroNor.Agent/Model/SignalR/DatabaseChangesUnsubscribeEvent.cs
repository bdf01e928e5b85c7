/*
 * Event naming an entity type to unsubscribe from.
 */
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public class DatabaseChangesUnsubscribeEvent : SignalREventBase
{
    public string EntityType { get; set; }
}
