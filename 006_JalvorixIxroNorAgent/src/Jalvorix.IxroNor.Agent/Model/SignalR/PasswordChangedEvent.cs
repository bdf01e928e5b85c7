/*
 * Event with no data beyond the inherited sender id.
 */
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public class PasswordChangedEvent : SignalREventBase
{

}
