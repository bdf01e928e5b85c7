/*
 * Keeps the agent executable running while any of TeamsProcessWatcher.ProcessNames is running.
 * Start launches the scheduler, runs CheckAgentIsStarted on a timer and hooks the watcher's
 * ProcessStart event to StartAgent. Wait then blocks the caller on a ManualResetEvent until Stop,
 * from another thread, cancels the watcher, tears down the scheduler and sets that event. Call
 * Start before Wait, and Stop to let Wait return.
 */
using System;
using System.Windows.Interop;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Jobs;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.ProcessHelpers;

namespace Jalvorix.IxroNor.Agent;

public class WatchDog
{
    private readonly ILogger<WatchDog> _logger;
    private readonly ISchedulerService _schedulerService;
    private readonly AppSettings _appSettings;

    private readonly ManualResetEvent _resetEvent;
    private readonly CancellationTokenSource _cts;

    private readonly TeamsProcessWatcher _watcher;
    private readonly ProcessHelper _processHelper;

    /// <summary>
    /// The agent executable is looked up next to the running assembly, so both must be deployed in
    /// the same folder.
    /// </summary>
    private readonly string _agentPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Jalvorix.IxroNor.Agent.exe");

    public WatchDog(ILogger<WatchDog> logger, ISchedulerService schedulerService, IOptions<AppSettings> appSettings, TeamsProcessWatcher watcher, ProcessHelper processHelper)
    {
        _logger = logger;
        _schedulerService = schedulerService;
        _appSettings = appSettings.Value;

        _watcher = watcher;
        _processHelper = processHelper;

        _cts = new CancellationTokenSource();
        // The event starts unsignalled, so Wait blocks until Stop sets it.
        _resetEvent = new(false);
    }

    public WatchDog Start()
    {
        // Clears any earlier signal so a later Wait blocks again.
        _resetEvent.Reset();

        _schedulerService.StartAsync();

        int intervalInMinutes = _appSettings.CheckAgentIsStartedMinutes;
        _logger.LogInformation($"Scheduling CheckAgentIsStarted job with {intervalInMinutes} minutes interval");
        // The setting is in minutes and the job interval is given as minutes times 60, so a
        // setting of 5 schedules the job every 300.
        if (!_schedulerService.ScheduleJob<CheckAgentIsStarted>(intervalInMinutes * 60))
        {
            // A failed schedule is only logged, and startup goes on with the process watcher
            // alone.
            _logger.LogInformation("Failed to scheduler {JobName} job", _schedulerService.GetJobName<CheckAgentIsStarted>());
        }

        _logger.LogInformation("Starting watching for Teams process");
        // Each ProcessStart event runs the same checks as the scheduled job through StartAgent.
        _watcher.ProcessStart += (_ , _) => 
        {
            StartAgent();
        };

        _logger.LogInformation("Jalvorix.IxroNor.Agent service started");

        return this;
    }

    public void Wait()
    {
        _logger.LogInformation("Waiting for exit signal");

        _resetEvent.WaitOne();

        _logger.LogInformation("Exit signal received");
    }

    public void Stop()
    {
        _logger.LogInformation("Stopping Jalvorix.IxroNor.Agent service");

        _watcher.CancelWatch();
        _schedulerService.DestroyAsync();

        _logger.LogInformation("Sending exit signal");

        _cts.Cancel();
        // Setting the event releases the thread blocked in Wait.
        _resetEvent.Set();
    }

    /// <summary>
    /// Starts the agent only when a watched process is running and no agent process is running, so
    /// repeated calls do not start duplicates.
    /// </summary>
    public void StartAgent()
    {
        if (!_processHelper.IsAnyProcessRunning(TeamsProcessWatcher.ProcessNames))
        {
            _logger.LogInformation($"Processes {String.Join(',', TeamsProcessWatcher.ProcessNames)} is not running. Skip starting agent automatically.");
            return;
        }

        if (_processHelper.IsAgentProcessRunning())
        {
            _logger.LogInformation("Agent process already running. Skip starting agent automatically.");
            return;
        }

        _logger.LogInformation("Starting agent application");
        _processHelper.StartProcess(_agentPath);

        _logger.LogInformation("Agent application started");
    }
}
