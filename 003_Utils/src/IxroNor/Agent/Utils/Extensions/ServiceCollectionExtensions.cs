/*
 * Registers the agent's shared infrastructure in one call: Serilog-based logging bound to the
 * shared level switch, a Quartz scheduler that builds jobs through DI, and helper services.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Serilog;
using Jalvorix.IxroNor.Agent.Utils.DirectoryHelpers;
using Jalvorix.IxroNor.Agent.Utils.ProcessHelpers;
using Jalvorix.IxroNor.Agent.Utils.Scheduler;
using Jalvorix.IxroNor.Agent.Utils.TimeHelpers;
using Jalvorix.IxroNor.Common.Logging;
using Jalvorix.Utils.Core.Logging;

namespace Jalvorix.IxroNor.Agent.Utils.Extensions;

public static class ServiceCollectionExtensions
{
    public static void AddUtils(this IServiceCollection services, IConfiguration configuration)
    {
        // JSON node objects are logged as scalar values, not broken into properties. The Version
        // property comes from the entry assembly and is null when that assembly cannot be read.
        services.AddLogging(builder => builder.AddJalvorixSerilog(configuration, null, loggerConfig =>
        {
            loggerConfig
                .Destructure.AsScalar<JsonObject>()
                .Destructure.AsScalar<JsonArray>()
                .Enrich.WithProperty("Version", Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString())
                .Enrich.FromGlobalLogContext()
                .Enrich.WithEnvironmentUserName()
                .Enrich.With<LogLevelPropertyFilter>()
                .MinimumLevel.ControlledBy(AppLogLevelConfiguration.LevelSwitch);
        }));

        services.AddSingleton<StdSchedulerFactory>();
        services.AddTransient<IJobFactory, JobFactory>();
        // The scheduler is built lazily on first resolution, with a blocking wait on the async
        // factory. Assigning the DI-aware job factory lets job classes take constructor
        // dependencies.
        services.AddSingleton<IScheduler>((sp) =>
        {
            var schedulerFactory = sp.GetService<StdSchedulerFactory>() ?? throw new NullReferenceException("Scheduler factory is not registered");
            var scheduler = schedulerFactory.GetScheduler().GetAwaiter().GetResult();

            var jobFactory = sp.GetService<IJobFactory>() ?? throw new NullReferenceException("Job factory is not registered");
            scheduler.JobFactory = jobFactory;

            return scheduler;
        });
        // Transient, but every SchedulerService wraps the same singleton IScheduler, so all
        // instances see the same jobs.
        services.AddTransient<ISchedulerService, SchedulerService>();

        services.AddTransient<ProcessHelper>();
        services.AddTransient<ITimeProvider, TimeHelpers.TimeProvider>();
        services.AddTransient<DirectoryHelper>();

        // A single aggregator instance, so publishers and subscribers share one event hub.
        services.AddSingleton<IEventAggregator, EventAggregator>();
    }
}
