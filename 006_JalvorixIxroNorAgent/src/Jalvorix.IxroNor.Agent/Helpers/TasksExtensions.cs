/*
 * Attaches a continuation that runs only when the task faults and logs each flattened inner
 * exception; the returned task is that continuation, not the original task.
 */
using System.Threading.Tasks;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Jalvorix.IxroNor.Agent.Helpers;

internal static class TasksExtensions
{
    /// <summary>
    /// Captured once when the class initialises, so a later reassignment of Log.Logger is not
    /// picked up here.
    /// </summary>
    static ILogger logger = Log.Logger;
    public static Task LogExceptions(this Task task)
    {
        return task.ContinueWith(t =>
        {
            foreach (var e in t.Exception.Flatten().InnerExceptions)
                logger?.Error(e, "Task faulted.");
        }, TaskContinuationOptions.OnlyOnFaulted);
    }
}
