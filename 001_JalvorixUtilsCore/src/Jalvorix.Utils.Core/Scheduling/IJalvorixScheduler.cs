using Quartz;

namespace Jalvorix.Utils.Core.Scheduling;

/// <summary>
///     Jalvorix scheduler
/// </summary>
public interface IJalvorixScheduler
{
    /// <summary>
    ///     The scheduler's context.
    /// </summary>
    SchedulerContext Context { get; }

    /// <summary>
    ///     Schedules a job repeated every given number of seconds.
    /// </summary>
    bool ScheduleJob<T>(int intervalSec, object instance = null) where T : IJob;

    /// <summary>
    ///     Schedules a job with the given schedule.
    /// </summary>
    bool ScheduleJob<T>(IScheduleBuilder schedule, object instance = null) where T : IJob;

    /// <summary>
    ///     Adds a durable job.
    /// </summary>
    bool AddJob(IJobDetail job);

    /// <summary>
    ///     Schedules a trigger.
    /// </summary>
    bool ScheduleJob(ITrigger trigger);

    /// <summary>
    ///     Schedules a job that runs once after the given time.
    /// </summary>
    bool ScheduleOneTimeJob<T>(int startAfter, IntervalUnit intervalUnit, object instance = null) where T : IJob;

    /// <summary>
    ///     Unschedules a job.
    /// </summary>
    bool UnscheduleJob<T>() where T : IJob;

    /// <summary>
    ///     Unschedules a trigger by its key.
    /// </summary>
    bool UnscheduleJob(string triggerKey);

    /// <summary>
    ///     Runs a job now.
    /// </summary>
    void TriggerJob<T>(Dictionary<string, object> contextData = null) where T : IJob;

    /// <summary>
    ///     Adds a scheduler listener.
    /// </summary>
    bool AddSchedulerListener(ISchedulerListener listener);

    /// <summary>
    ///     Tells whether a job is scheduled.
    /// </summary>
    bool IsJobScheduled<T>() where T : IJob;

    /// <summary>
    ///     Gets a job's detail.
    /// </summary>
    IJobDetail GetJobDetail<T>() where T : IJob;
}
