/*
 * App state lifecycle of initialize, start and destroy, plus a getter for the agent SIP string.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface IAppStateService
{
	Task InitializeAsync();

	Task StartAsync();

	void Destroy();

	string GetAgentSip();
}
