using Quartz;

namespace Jalvorix.Utils.Core.Scheduling;

/// <summary>
///     Usefull Jalvorix Scheduler Extensions
/// </summary>
public static class JalvorixSchedulerExtensions
{
    /// <summary>
    ///     Gets job instance
    /// </summary>
    public static T GetInstance<T>(this IJobExecutionContext context) where T : class
    {
        return JalvorixScheduler.GetInstanceFromContext<T>(context);
    }
}
