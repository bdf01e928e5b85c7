/*
 * Wraps the shared Quartz scheduler so callers schedule jobs by type. Each job type gets job key =
 * type FullName and trigger key "Trigger:" + FullName, so at most one job per type exists at a
 * time. StartAsync and DestroyAsync pause and resume the whole scheduler without shutting it down,
 * so it can be started again. Scheduling methods block synchronously on Quartz's async calls.
 */
using Microsoft.Extensions.Logging;
using Quartz;

namespace Jalvorix.IxroNor.Agent.Utils.Scheduler;

public class SchedulerService : ISchedulerService
{
    private readonly IScheduler _scheduler;
    private readonly ILogger<SchedulerService> _logger;

    public SchedulerService(IScheduler scheduler, ILogger<SchedulerService> logger)
    {
        _scheduler = scheduler;
        _logger = logger;
    }

    public async Task StartAsync()
    {
        _logger.LogInformation("Starting scheduler service...");
        await _scheduler.Start();
        // Resume undoes a previous DestroyAsync, which only paused everything.
        await _scheduler.ResumeAll();
        _logger.LogInformation("Scheduler service started");
    }

    public bool ScheduleJob<T>(int intervalSec) where T : IJob
    {
        // For example, intervalSec 30 fires at once, then every 30 seconds until unscheduled.
        var simpleScheduler = SimpleScheduleBuilder.RepeatSecondlyForever(intervalSec);
        return ScheduleJob<T>(simpleScheduler);
    }

    public bool ScheduleJob<T>(IScheduleBuilder schedule) where T : IJob
    {
        var jobName = GetJobName<T>();
        // Guards against a type with no FullName.
        if (jobName == null) return false;

        var job = JobBuilder.Create<T>()
            .WithIdentity(jobName)
            .Build();

        var trigger = TriggerBuilder.Create()
            .WithIdentity(GetTriggerName<T>())
            .WithSchedule(schedule)
            .StartAt(DateTimeOffset.Now)
            .ForJob(job)
            .Build();

        try
        {
            // Scheduling an already-scheduled type clashes on the job key. Quartz reports that as
            // a SchedulerException, so the call returns false and the existing job stays.
            _scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
        }
        catch (SchedulerException e)
        {
            _logger.LogWarning(e, "Failed to schedule {JobName} job", jobName);
            return false;
        }

        return true;
    }

    public bool ScheduleOneTimeJob<T>(int startAfter, IntervalUnit intervalUnit) where T : IJob
    {
        var jobName = GetJobName<T>();
        if (jobName == null) return false;

        var job = JobBuilder.Create<T>()
            .WithIdentity(jobName)
            .Build();

        // No schedule is given, so the trigger fires once. For example, startAfter 5 with
        // IntervalUnit.Minute fires five minutes from now.
        var trigger = TriggerBuilder.Create()
            .WithIdentity(GetTriggerName<T>())
            .StartAt(DateBuilder.FutureDate(startAfter, intervalUnit))
            .ForJob(job)
            .Build();

        try
        {
            _scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
        }
        catch (SchedulerException e)
        {
            _logger.LogWarning(e, "Failed to schedule {JobName} job", jobName);
            return false;
        }

        return true;
    }

    public bool UnscheduleJob<T>() where T : IJob
    {
        var jobName = GetJobName<T>();
        if (jobName == null) return false;

        // DeleteJob also removes the job's triggers. Its result is not inspected, so true means
        // only that a job name was found.
        _scheduler.DeleteJob(new JobKey(jobName));
        return true;
    }

    public bool IsJobScheduled<T>() where T : IJob
    {
        var jobName = GetJobName<T>();
        // Blocks on the async existence check.
        return jobName != null && _scheduler.CheckExists(new JobKey(jobName)).Result;
    }

    public async Task DestroyAsync()
    {
        _logger.LogInformation("Stopping scheduler service...");
        // Pauses every trigger but keeps jobs and the scheduler alive, so StartAsync can resume
        // them.
        await _scheduler.PauseAll();
        _logger.LogInformation("Scheduler service stopped");
    }

    public string GetJobName<T>() where T : IJob
    {
        return typeof(T).FullName;
    }

    private string GetTriggerName<T>(string additionalIdentifier = null) where T : IJob
    {
        // Callers in this class pass no suffix, so null is appended as an empty string.
        return "Trigger:" + typeof(T).FullName + additionalIdentifier;
    }
}
