using Quartz;

namespace Jalvorix.Utils.Core.Scheduling;

/// <summary>
///     Jalvorix scheduler
/// </summary>
public class JalvorixScheduler : IJalvorixScheduler
{
    private readonly IScheduler _scheduler;
    private readonly ISchedulerSettings _schedulerSettings;

    /// <inheritdoc />
    public SchedulerContext Context => _scheduler.Context;

    /// <summary>
    ///     Constructor.
    /// </summary>
    public JalvorixScheduler(IScheduler scheduler, ISchedulerSettings schedulerSettings)
    {
        _scheduler = scheduler;
        _schedulerSettings = schedulerSettings;
    }

    /// <inheritdoc />
    public bool ScheduleJob<T>(int intervalSec, object instance = null) where T : IJob
    {
        return ScheduleJob<T>(SimpleScheduleBuilder.RepeatSecondlyForever(intervalSec), instance);
    }

    /// <inheritdoc />
    public bool ScheduleJob<T>(IScheduleBuilder schedule, object instance = null) where T : IJob
    {
        if (_schedulerSettings.DisableScheduler)
        {
            return false;
        }

        var job = JobBuilder.Create<T>()
            .WithIdentity(GetJobName<T>())
            .Build();

        var trigger = TriggerBuilder.Create()
            .WithIdentity(GetTriggerName<T>())
            .WithSchedule(schedule)
            .StartAt(DateTimeOffset.Now)
            .ForJob(job)
            .Build();

        if (instance != null)
        {
            job.JobDataMap["Instance"] = instance;
        }

        _scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
        return true;
    }

    /// <inheritdoc />
    public bool AddJob(IJobDetail job)
    {
        if (_schedulerSettings.DisableScheduler)
        {
            return false;
        }

        if (!_scheduler.CheckExists(job.Key).GetAwaiter().GetResult())
        {
            _scheduler.AddJob(job, false).GetAwaiter().GetResult();
        }

        return true;
    }

    /// <inheritdoc />
    public bool ScheduleJob(ITrigger trigger)
    {
        if (_schedulerSettings.DisableScheduler)
        {
            return false;
        }

        if (trigger.JobKey == null)
        {
            return false;
        }

        _scheduler.ScheduleJob(trigger).GetAwaiter().GetResult();
        return true;
    }

    /// <inheritdoc />
    public bool ScheduleOneTimeJob<T>(int startAfter, IntervalUnit intervalUnit, object instance = null) where T : IJob
    {
        if (_schedulerSettings.DisableScheduler)
        {
            return false;
        }

        var job = JobBuilder.Create<T>()
            .WithIdentity(GetJobName<T>())
            .Build();

        var trigger = TriggerBuilder.Create()
            .WithIdentity(GetTriggerName<T>())
            .StartAt(DateBuilder.FutureDate(startAfter, intervalUnit))
            .ForJob(job)
            .Build();

        if (instance != null)
        {
            job.JobDataMap["Instance"] = instance;
        }

        _scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
        return true;
    }

    /// <inheritdoc />
    public bool UnscheduleJob<T>() where T : IJob
    {
        if (_schedulerSettings.DisableScheduler)
        {
            return false;
        }

        _scheduler.DeleteJob(new JobKey(GetJobName<T>()));
        return true;
    }

    /// <inheritdoc />
    public bool UnscheduleJob(string triggerKey)
    {
        return _schedulerSettings.DisableScheduler == false && _scheduler.UnscheduleJob(new TriggerKey(triggerKey)).GetAwaiter().GetResult();
    }

    /// <inheritdoc />
    public void TriggerJob<T>(Dictionary<string, object> contextData = null) where T : IJob
    {
        var jobName = new JobKey(GetJobName<T>());

        if (contextData != null)
        {
            var map = new JobDataMap();
            foreach (var item in contextData)
            {
                map.Add(item.Key.ToLower(), item.Value);
            }

            _scheduler.TriggerJob(jobName, map);
        }
        else
        {
            _scheduler.TriggerJob(jobName);
        }
    }

    /// <inheritdoc />
    public bool AddSchedulerListener(ISchedulerListener listener)
    {
        if (_schedulerSettings.DisableScheduler)
        {
            return false;
        }

        _scheduler.ListenerManager.AddSchedulerListener(listener);
        return true;
    }

    /// <inheritdoc />
    public bool IsJobScheduled<T>() where T : IJob
    {
        return _scheduler.CheckExists(new JobKey(GetJobName<T>())).GetAwaiter().GetResult();
    }

    /// <inheritdoc />
    public IJobDetail GetJobDetail<T>() where T : IJob
    {
        return _scheduler.GetJobDetail(new JobKey(GetJobName<T>())).GetAwaiter().GetResult();
    }

    /// <summary>
    ///     Usage: JalvorixScheduler.GetInstanceFromContext\<Type\>(context)
    /// </summary>
    public static T GetInstanceFromContext<T>(IJobExecutionContext jobContext) where T : class
    {
        return jobContext.JobDetail.JobDataMap["Instance"] as T;
    }

    /// <summary>
    ///     Get the data from the job context
    /// </summary>
    public static object GetContextData(IJobExecutionContext jobContext, string key)
    {
        key = key.ToLower();

        if (jobContext.MergedJobDataMap.ContainsKey(key))
        {
            return jobContext.MergedJobDataMap[key];
        }

        return null;
    }

    /// <summary>
    ///     Get the full job name
    /// </summary>
    public static string GetJobName<T>() where T : IJob
    {
        return typeof(T).FullName;
    }

    /// <summary>
    ///     Get the full trigger name
    /// </summary>
    public static string GetTriggerName<T>(string additionalIdentifier = null) where T : IJob
    {
        return $"Trigger:{typeof(T).FullName}{additionalIdentifier}";
    }

    /// <summary>
    ///     Gets additional trigger name
    /// </summary>
    public static string GetScheduleTriggerName(long additionalIdentifier)
    {
        return GetScheduleTriggerName(additionalIdentifier.ToString());
    }

    /// <summary>
    ///     Gets a additional trigger name with a string identifier.
    /// </summary>
    public static string GetScheduleTriggerName(string additionalIdentifier)
    {
        return "SheduleTrigger" + additionalIdentifier;
    }
}
