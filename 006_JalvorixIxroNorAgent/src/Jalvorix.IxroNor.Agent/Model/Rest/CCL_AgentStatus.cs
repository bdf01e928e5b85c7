/*
 * Request body holding a single agent status value.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class SetCCLAgentStatusRequest
{
	public CCLAgentStatus AgentStatus {get;set;}
}
