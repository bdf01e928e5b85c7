/*
 * Contract for scheduling Quartz jobs keyed by job type. The scheduling methods report failure
 * through a false return instead of throwing.
 */
using Quartz;

namespace Jalvorix.IxroNor.Agent.Utils;

public interface ISchedulerService
{
    Task StartAsync();
    bool ScheduleJob<T>(IScheduleBuilder schedule) where T : IJob;
    bool ScheduleJob<T>(int intervalSec) where T : IJob;
    bool ScheduleOneTimeJob<T>(int startAfter, IntervalUnit intervalUnit) where T : IJob;
    bool UnscheduleJob<T>() where T : IJob;
    bool IsJobScheduled<T>() where T : IJob;
    Task DestroyAsync();
    string GetJobName<T>() where T : IJob;
}
