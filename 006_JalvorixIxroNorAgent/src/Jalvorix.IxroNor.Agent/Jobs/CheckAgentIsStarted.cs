/*
 * A Quartz job that calls WatchDog.StartAgent each time it fires; DisallowConcurrentExecution
 * keeps two runs from overlapping.
 */
using System.Threading.Tasks;
using Quartz;

namespace Jalvorix.IxroNor.Agent.Jobs;

[DisallowConcurrentExecution]
public class CheckAgentIsStarted : IJob
{
	private readonly WatchDog _app;

	public CheckAgentIsStarted(WatchDog app)
	{
		_app = app;
	}

	public Task Execute(IJobExecutionContext context)
	{
		_app.StartAgent();

		return Task.CompletedTask;
	}
}
