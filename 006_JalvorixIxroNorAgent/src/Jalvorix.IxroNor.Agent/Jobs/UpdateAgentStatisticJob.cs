/*
 * A Quartz job that awaits the call-center statistic update on each firing;
 * DisallowConcurrentExecution stops a new run from starting while a slow update is still running.
 */
using System.Threading.Tasks;
using Quartz;
using Jalvorix.IxroNor.Agent.Services;

namespace Jalvorix.IxroNor.Agent.Jobs;

[DisallowConcurrentExecution]
public class UpdateAgentStatisticJob : IJob
{
	private readonly ICallCenterService _callCenterService;

	public UpdateAgentStatisticJob(ICallCenterService callCenterService)
	{
		_callCenterService = callCenterService;
	}

	public async Task Execute(IJobExecutionContext context)
	{
		await _callCenterService.UpdateStatistic();
	}
}
