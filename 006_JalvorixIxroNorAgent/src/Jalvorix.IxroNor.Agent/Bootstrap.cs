/*
 * Picks one of two run modes for the process and keeps a single instance of each. Start takes the
 * watchdog path when FirstRun or StartAsService is set, otherwise the WPF application path. Both
 * paths kill other processes of the same kind (not the current one), write a lock file with the
 * current process id, then block until their work ends.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils.ProcessHelpers;

namespace Jalvorix.IxroNor.Agent
{
    public class Bootstrap
    {
        private readonly ILogger<Bootstrap> _logger;
        private readonly ProcessHelper _processHelper;
        private readonly WatchDog _watchDog;
        private readonly IServiceProvider _serviceProvider;

        public Bootstrap(ILogger<Bootstrap> logger, ProcessHelper processHelper, WatchDog watchDog, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _processHelper = processHelper;
            _watchDog = watchDog;
            _serviceProvider = serviceProvider;

            // Hooked in the constructor so failures are logged from the start; the handler only
            // logs and cannot stop the runtime from terminating.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // If the thrown object is not an Exception, the cast gives null and only the message
            // and sender are logged.
            _logger.LogError(e.ExceptionObject as Exception, "Unhandled exception: Sender={Sender}.", sender);
        }

        public void Start(StartupOptions options)
        {
            if (options.FirstRun || options.StartAsService)
            {
                StartAsWatchdog();
            }
            else
            {
                StartAsApp();
            }
        }

        private void StartAsWatchdog()
        {
            _logger.LogInformation("Starting Jalvorix.IxroNor.Agent service");

            var ids = _processHelper.GetServiceProcessIds(excludeCurrent: true);
            if (ids.Any())
            {
                _logger.LogWarning("A watchdog process is already being run, killing existed processes");
                _processHelper.KillProcesses(ids);
            }

            // Written only after the older processes are killed, so the lock file names the
            // surviving process.
            _processHelper.CreateServiceTmpLockFileForCurrentProcessId();
            // Blocks the calling thread for the watchdog's whole run; a fault surfaces here as an
            // AggregateException.
            _watchDog.Start().Wait();
        }

        private void StartAsApp()
        {
            _logger.LogInformation("Starting Jalvorix.IxroNor.Agent application");

            var ids = _processHelper.GetAgentProcessIds(excludeCurrent: true);
            if (ids.Any())
            {
                _logger.LogWarning("Existed Agent's processes were found (count = {Count}). Killing them all", ids.Count);
                _processHelper.KillProcesses(ids);
            }

            _processHelper.CreateAgentTmpLockFileForCurrentProcessId();
            var app = _serviceProvider.GetRequiredService<App>();
            var initializationService = _serviceProvider.GetRequiredService<IInitializationService>();
            var analyticsTracker = _serviceProvider.GetRequiredService<IAnalyticsTrackerService>();

            // Must come before Run, because OnStartup shuts the application down when no
            // initialization service has been set.
            app.Initialize(initializationService, analyticsTracker);

            try
            {
                app.Run();
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Unhandled exception");
                throw;
            }
        }
    }
}
