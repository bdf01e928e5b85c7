/*
 * Lists the three kinds of client: Agent, Portal and Service.
 */
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public enum SignalRClientTypes
{
	Agent,
	Portal,
	Service
}
