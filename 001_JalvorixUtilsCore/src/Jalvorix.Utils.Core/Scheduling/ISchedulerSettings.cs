namespace Jalvorix.Utils.Core.Scheduling;

public interface ISchedulerSettings
{
    bool DisableScheduler { get; }
}
