/*
 * Event carrying the connected agent's client info.
 */
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public class AgentConnectedEvent : SignalREventBase
{
    public AgentClientInfo AgentInfo { get; set; }
}
