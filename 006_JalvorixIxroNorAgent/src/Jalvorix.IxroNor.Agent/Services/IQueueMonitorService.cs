/*
 * An IHostedService, so the generic host calls StartAsync and StopAsync; Force is its one extra
 * call.
 */
using Microsoft.Extensions.Hosting;

namespace Jalvorix.IxroNor.Agent.Services;

public interface IQueueMonitorService : IHostedService
{
	void Force();
}
