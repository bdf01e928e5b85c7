/*
 * Names the three kinds of entity change, used when subscribing to database changes.
 */
namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public enum EntityOperations
{
	Created,
	Updated,
	Deleted
}
