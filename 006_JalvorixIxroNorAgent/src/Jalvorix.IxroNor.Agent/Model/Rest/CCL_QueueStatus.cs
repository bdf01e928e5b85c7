/*
 * Request body holding a single queue status value.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class SetCCLQueueStatusRequest
{
	public CCLQueueStatus QueueStatus {get;set;}
}
