/*
 * Lets Quartz build jobs through the DI container and disposes them once they finish.
 */
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;

namespace Jalvorix.IxroNor.Agent.Utils.Scheduler;

public class JobFactory : IJobFactory
{
    private readonly IServiceProvider _serviceProvider;

    public JobFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
    {
        // ActivatorUtilities fills the job's constructor parameters from the service provider, so
        // each firing gets a fresh instance with its dependencies injected.
        return ActivatorUtilities.CreateInstance(_serviceProvider, bundle.JobDetail.JobType) as IJob;
    }

    public void ReturnJob(IJob job)
    {
        var disposable = job as IDisposable;
        // Only jobs that implement IDisposable are disposed; the rest are ignored.
        disposable?.Dispose();
    }
}
