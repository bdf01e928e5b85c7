/*
 * Runs the agent's WPF application shell. Bootstrap calls Initialize before Run, and OnStartup
 * depends on that. OnStartup installs global exception handlers and bundled dependencies. It
 * subscribes to login, logout and service-URL events, which drive the initialization service on
 * thread-pool tasks, starts InitializeAsync, and creates the shared WebView2 environment. OnExit
 * waits for service teardown while still pumping the dispatcher, then removes the event
 * subscriptions.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Web.WebView2.Core;
using Prism.Events;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Installer;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;

namespace Jalvorix.IxroNor.Agent
{
    public partial class App
    {
        /// <summary>
        /// Stays null until OnStartup finishes creating it, so code that reads it during early
        /// startup can see null.
        /// </summary>
        public static CoreWebView2Environment? WebViewEnvironment { get; private set; }

        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<App> _logger;
        private IInitializationService? _initializationService;
        private IAnalyticsTrackerService? _analyticsTracker;
        private SubscriptionToken? _login;
        private SubscriptionToken? _logout;
        private SubscriptionToken? _ixroNorServiceUrlChanged;

        /// <summary>
        /// Static, so the guard holds across App instances in the process and a second OnStartup
        /// call returns at once.
        /// </summary>
        private static bool _appStartupInitiated;

        public App(IEventAggregator eventAggregator, ILogger<App> logger)
        {
            _eventAggregator = eventAggregator;
            _logger = logger;

            StyleManager.ApplicationTheme = new Office2019Theme();

            InitializeComponent();
        }

        public void Initialize(IInitializationService initializationService, IAnalyticsTrackerService analyticsTracker)
        {
            _initializationService = initializationService;
            _analyticsTracker = analyticsTracker;
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            _logger.LogDebug("Application Startup begin...");
            if (_appStartupInitiated == true)
            {
                _logger.LogError("Application startup already initiated. Multiple calling OnStartup! Skip startup.");
                return;
            }
            _appStartupInitiated = true;

            if (_initializationService == null)
            {
                // Model is not initialized, we can not start application.
                Current.Shutdown();
                return;
            }

            base.OnStartup(e);

            DispatcherUnhandledException += OnDispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskExceptionsHandler;

            InstallExternalDependencies();

            _login = _eventAggregator.GetEvent<LoginEvent>().Subscribe(args =>
            {
                _logger.LogDebug("Login event caught. Starting initialization service.");
                // Moved to the thread pool so the event publisher is not blocked while the
                // initialization service starts.
                Task.Run(async () => await _initializationService!.StartAsync(args)).LogExceptions();
            });

            _logout = _eventAggregator.GetEvent<LogoutEvent>().Subscribe(() =>
            {
                Task.Run(async () => await _initializationService!.DestroyAsync()).LogExceptions();
            });

            _ixroNorServiceUrlChanged = _eventAggregator.GetEvent<IxroNorServiceUrlChangedEvent>().Subscribe(OnIxroNorServiceUrlChanged);

            // Started without awaiting, so startup continues at once while initialization runs in
            // the background.
            Task.Run(async () => await _initializationService!.InitializeAsync()).LogExceptions();

            // WebView2 environment, created once per application start
            string webViewUserData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalvorix.IxroNor.Agent", "WebView2Cache");
            if (!Directory.Exists(webViewUserData))
            {
                Directory.CreateDirectory(webViewUserData);
            }
            // OnStartup is async void, so from here the caller resumes while the environment is
            // created; the later log line runs only after creation succeeds.
            WebViewEnvironment = await CoreWebView2Environment.CreateAsync(null, webViewUserData, null);

            _logger.LogDebug("Application Startup end.");
        }

        private void InstallExternalDependencies()
        {
            var appRootDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            DependenciesInstaller.InstallDependencies(appRootDirectory!);
        }

        private void OnIxroNorServiceUrlChanged(IxroNorServiceUrlChangedEventArgs obj)
        {
            Task.Run(async () =>
            {
                // The logout runs first, then the message box blocks this pool thread until the
                // user dismisses it. The restart waits for that.
                await _initializationService!.AuthService.LogoutAsync();
                MessageBox.Show("Application will be restarted.", "IxroNor");
                // Builds the executable path by swapping the extension, e.g.
                // "…\Jalvorix.IxroNor.Agent.dll" becomes "…\Jalvorix.IxroNor.Agent.exe".
                System.Diagnostics.Process.Start(ResourceAssembly.Location.Replace(".dll", ".exe"));
                // Shutdown must run on the UI thread, and this code is on a pool thread.
                Current.Dispatcher.Invoke(() => {
                    Current.Shutdown();
                });
            }).LogExceptions();
        }

        // https://github.com/Reactive-Extensions/Rx.NET/issues/262#issuecomment-349179240
        private void TaskExceptionsHandler(object? sender, UnobservedTaskExceptionEventArgs e)
        {
            _logger.LogCritical(e.Exception, "Unhandled task exception: {Message}", e.Exception?.Message);
            // Tracking failures are swallowed so the handler itself never throws.
            try { _analyticsTracker!.TrackEvent(AnalyticsEventType.Exception); } catch { }
            // Marks the exception as observed, so the runtime's unobserved-task policy does not
            // escalate it further.
            e.SetObserved();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                _logger.LogCritical(e.Exception, "Unhandled dispatcher exception: {Message}. {Metrics}", e.Exception?.Message, GetMetrics());
                _analyticsTracker!.TrackEvent(AnalyticsEventType.Exception);
            }
            catch { }
            // With Handled set, the application keeps running after logging instead of
            // terminating.
            e.Handled = true;  // suppress dialog; prevent cascaded exceptions during modal rendering teardown
        }

        private string GetMetrics()
        {
            try
            {
                // Managed heap - triggers a full GC first
                double totalMb = GC.GetTotalMemory(forceFullCollection: true) / (1024.0 * 1024.0);
                // Physical RAM available to OS and all processes alike
                double freePhysMb = new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory / (1024.0 * 1024.0);
                // This process - WorkingSet64 is the Windows Task Manager "Memory" value, PrivateMemorySize64 includes virtual pages
                using var proc = System.Diagnostics.Process.GetCurrentProcess();
                proc.Refresh();
                long workingSet = proc.WorkingSet64;
                long privateMem = proc.PrivateMemorySize64;
                // Bytes convert to megabytes by dividing by 1,048,576; a working set of
                // 104,857,600 bytes is logged as 100.00Mb.
                double workingSetMb = workingSet / (1024.0 * 1024.0);
                double privateMb = privateMem / (1024.0 * 1024.0);
                return $"Total used RAM memory of process: {workingSetMb:F2}Mb, private memory of process (include virtual pages): {privateMb:F2}Mb, managed memory: {totalMb:F2}Mb, Free memory: {freePhysMb:F2}Mb.";
            }
            catch (Exception ex)
            {
                // Metrics are collected while an error is being handled, so any failure here
                // becomes a message rather than a second exception.
                return $"Metrics unavailable: {ex.Message}";
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Block on DestroyAsync so the SDK's LoginNotify C# delegate is unregistered
            // BEFORE CLR engine teardown - fire-and-forget races the NPAPI teardown and
            // the SDK's C++ calls into a freed managed delegate, crashing the process.
            if (_initializationService != null)
            {
                RunAndPumpDispatcherUntilComplete(_initializationService.DestroyAsync());
                // Only reached when Initialize ran, so the tracker is set here too.
                RunAndPumpDispatcherUntilComplete(_analyticsTracker!.DisposeAsync().AsTask());
            }

            DispatcherUnhandledException -= OnDispatcherUnhandledException;

            _eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(_logout);
            _eventAggregator.GetEvent<LoginEvent>().Unsubscribe(_login);
            _eventAggregator.GetEvent<IxroNorServiceUrlChangedEvent>().Unsubscribe(_ixroNorServiceUrlChanged);

            _logger.LogInformation("Application Exit");

            base.OnExit(e);
        }

        private void RunAndPumpDispatcherUntilComplete(Task task)
        {
            // A nested dispatcher frame keeps the UI thread processing messages while waiting.
            // Work that must return to this thread can then finish instead of deadlocking, as it
            // could with a plain Wait.
            var frame = new DispatcherFrame();
            // Runs whether the task succeeds, faults or is cancelled. It posts the stop request to
            // the dispatcher, which ends the nested frame so PushFrame returns.
            task.ContinueWith(_ => Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false)), TaskScheduler.Default);
            Dispatcher.PushFrame(frame);
            // The task's exceptions are logged but not rethrown, so a cleanup failure does not
            // stop the rest of OnExit.
            if (task.Exception != null)
            {
                _logger.LogError(task.Exception, "Error during application exit cleanup.");
            }
        }
    }
}
