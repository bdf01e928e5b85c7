/*
 * Measures how long each kind of workflow takes and writes the timings to the log. StartTracking
 * starts or restarts one stopwatch per WorkflowType. Track logs the running time with a custom
 * message, and StopTracking stops the watch and logs the total. Both Track and StopTracking log an
 * error if StartTracking never ran for that type.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class WorkflowTracker : IWorkflowTracker
    {
        private readonly ILogger<WorkflowTracker> _logger;
        private readonly ConcurrentDictionary<WorkflowType, WorkflowTrackerInfo> _trackers =
            new ConcurrentDictionary<WorkflowType, WorkflowTrackerInfo>();

        public WorkflowTracker(ILogger<WorkflowTracker> logger)
        {
            _logger = logger;
        }

        public void StartTracking(WorkflowType workflowType, string message = "")
        {
            // Trackers are reused: a second start restarts the existing stopwatch from zero and
            // warns if the previous run was not stopped.
            if (_trackers.TryGetValue(workflowType, out var tracker))
            {
                if (tracker.Finished == false)
                {
                    _logger.LogWarning($"Tracker of workflow '{workflowType}' has not been finished. Restart it.");
                }

                tracker.Finished = false;
                tracker.Timer?.Restart();
            }
            else
            {
                var newTracker = new WorkflowTrackerInfo()
                {
                    Timer = new Stopwatch(),
                    Finished = false
                };

                newTracker.Timer.Start();
                _trackers.TryAdd(workflowType, newTracker);
            }

            _logger.LogInformation("Workflow: {Workflow} start tracking." + message, workflowType);
        }

        public void StopTracking(WorkflowType workflowType, string message = "")
        {
            if (_trackers.TryGetValue(workflowType, out var tracker))
            {
                tracker.Timer?.Stop();
                tracker.Finished = true;
                // Read after Stop, so the value stays fixed until the next StartTracking.
                var elapsedMilliseconds = tracker.Timer?.ElapsedMilliseconds;

                _logger.LogInformation("Workflow: {Workflow} stop tracking. {TrackingTime} msec." + message, workflowType, elapsedMilliseconds);
            }
            else
            {
                _logger.LogError($"Tracker of workflow '{workflowType}' not found.");
            }
        }


        public void Track(WorkflowType workflowType, string message, params object[] messageParams)
        {
            if (_trackers.TryGetValue(workflowType, out var tracker))
            {
                var elapsedMilliseconds = tracker.Timer?.ElapsedMilliseconds;

                // The arguments line up with the template placeholders: {Workflow}, then
                // {TrackingTime}, then the message's own. For a message " Step {Step}" with params
                // ["load"] after 1500 ms, the array is [workflowType, 1500, "load"]; a null params
                // array gives just the first two.
                var allParams = new object[2 + (messageParams?.Length ?? 0)];
                allParams[0] = workflowType;
                allParams[1] = elapsedMilliseconds;
                if (messageParams?.Length > 0)
                {
                    messageParams?.CopyTo(allParams, 2);
                }

                _logger.LogInformation("Workflow: {Workflow}, trackingTime: {TrackingTime} msec." + message, allParams);
            }
            else
            {
                _logger.LogError($"Tracker of workflow '{workflowType}' not found.");
            }
        }
    }
}
