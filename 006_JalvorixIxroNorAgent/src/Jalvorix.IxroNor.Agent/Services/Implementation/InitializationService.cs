/*
 * Drives the agent application's startup and shutdown. InitializeAsync shows the main window and
 * login view on the UI dispatcher, then chooses between auto-login from a saved IxroNor session
 * and Azure authentication, and hands off to StartAsync. StartAsync checks for updates,
 * authenticates, connects and authenticates the call service, then starts the background services
 * in a fixed order; the _started flag keeps it from running twice and is cleared on every early
 * exit or failure so a later call can proceed. DestroyAsync stops those services and clears
 * _started, and it also runs when an update is about to install.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using System.Windows;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Enums;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.ViewModel;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Common.Models;
using Jalvorix.IxroNor.MultiVideoStream;


namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class InitializationService : IInitializationService
{
    private readonly MainWindow _mainWindow;
    private readonly LoginUserControlViewModel _loginViewModel;
    private readonly IUpdateService _updateService;
    private readonly MultiVideoStreamService _multiVideoStreamService;
    private readonly ISchedulerService _schedulerService;
    private readonly ILogger _logger;
    private readonly IAuthenticationService _authService;
    private readonly ISignalRService _signalRService;
    private readonly ITaskbarService _taskbarService;
    private readonly IDialogService _dialogService;
    private readonly IAppStateService _appStateService;
    private readonly ICallService _callService;
    private readonly IIncidentService _incidentService;
    private readonly IApplicationInfoProvider _appInfoProvider;
    private readonly IIncidentVideoStorageService _incidentVideoStorageService;
    private readonly IAnalyticsTrackerService _analyticsTracker;
    private readonly IExternalDependenciesChecker _externalDependenciesChecker;
    private readonly IQueueMonitorService _queueMonitorService;

    /// <summary>
    /// Set at the start of StartAsync and cleared on any path that does not finish startup, and by
    /// DestroyAsync; a second call while it is set only logs a warning.
    /// </summary>
    private bool _started = false;

    public IAuthenticationService AuthService => _authService;

    public InitializationService(
        MainWindow mainWindow,
        LoginUserControlViewModel loginViewModel,
        IUpdateService updateService,
        ISchedulerService schedulerService,
        IAuthenticationService authService,
        ISignalRService signalRService,
        ITaskbarService taskbarService,
        IDialogService dialogService,
        IAppStateService appStateService,
        ICallService callService,
        IIncidentService incidentService,
        ILogger<InitializationService> logger,
        IApplicationInfoProvider appInfoProvider,
        MultiVideoStreamService multiVideoStreamService,
        IIncidentVideoStorageService incidentVideoStorageService,
        IAnalyticsTrackerService analyticsTracker,
        IExternalDependenciesChecker externalDependenciesChecker,
        IQueueMonitorService queueMonitorService)
    {
        _mainWindow = mainWindow;
        _loginViewModel = loginViewModel;
        _updateService = updateService;
        _schedulerService = schedulerService;
        _authService = authService;
        _signalRService = signalRService;
        _taskbarService = taskbarService;
        _dialogService = dialogService;
        _appStateService = appStateService;
        _callService = callService;
        _incidentService = incidentService;
        _logger = logger;
        _appInfoProvider = appInfoProvider;
        _multiVideoStreamService = multiVideoStreamService;
        _incidentVideoStorageService = incidentVideoStorageService;
        _analyticsTracker = analyticsTracker;
        _externalDependenciesChecker = externalDependenciesChecker;
        _queueMonitorService = queueMonitorService;
    }

    public async Task InitializeAsync()
    {
        _logger.LogInformation("Initialization service initializing...");
        
        // InvokeAsync with an async lambda yields a DispatcherOperation wrapping a Task; the outer
        // await obtains that Task and the inner await waits for the lambda to finish, so the
        // window is fully shown before authentication begins.
        await await Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            await _appStateService.InitializeAsync();
            _taskbarService.Start();
            _mainWindow.Login.DataContext = _loginViewModel;
            Application.Current.MainWindow = _mainWindow;
            _mainWindow.ShowActivated();
        });
        
        // IxroNor call center: skip Azure authentication entirely.
        // If a saved session is available, attempt auto-login immediately.
        if (_appInfoProvider.CallCenterType == CCType.IxroNor)
        {
            // With no saved session the method returns with only the window and login view shown;
            // with one, StartAsync runs in IxroNor mode with a null Credential.
            var savedCredential = CredentialStore.TryLoad();
            if (savedCredential != null)
            {
                _logger.LogInformation("Found saved IxroNor session, attempting auto-login.");
                await StartAsync(new CredentialEventArgs
                {
                    AuthMode = AppAuthMode.IxroNor,
                    Credential = null
                });
            }

            return;
        }

        var azureAuthResult = await _authService.AzureAuthenticateAsync();
        
        // An empty or missing access token ends initialization with only the window and login view
        // shown and no services started.
        if (string.IsNullOrEmpty(azureAuthResult?.AccessToken))
        {
            _logger.LogInformation("Initialization service - access token is null.");
            return;
        }
        
        // The window is marked logged in before StartAsync, and StartAsync(null) defaults to Azure
        // mode, which calls AzureAuthenticateAsync a second time.
        await SetIsLoggedIn();
        await StartAsync(null);
        
        if (_authService.IsLoggedIn)
        {
            await SetIsIxroNorLoggedIn();
        }
        
        _logger.LogInformation("Initialization service initialized.");
    }

    public async Task StartAsync(CredentialEventArgs? credentials)
    {
        // Callers such as InitializeAsync pass null to mean Azure mode with no explicit
        // credential.
        if (credentials == null)
        {
            credentials = new CredentialEventArgs
            {
                AuthMode = AppAuthMode.Azure,
                Credential = null
            };
        }


        if (_started)
        {
            _logger.LogWarning("Initialization service starting already called.");
            return;
        }
        
        _started = true;
        _logger.LogInformation("Initialization service starting...");

        var dispatcher = Application.Current.Dispatcher;
        
        await dispatcher.InvokeAsync(() =>
        {
            _loginViewModel.ErrorMessage = null;
        });

        // The outer finally hides the splash screen and sets the window title on every exit from
        // StartAsync, including early returns and rethrown exceptions; the inner catch only clears
        // _started before rethrowing.
        try
        {
            try
            {
                await dispatcher.InvokeAsync(() =>
                {
                    _loginViewModel.ErrorMessage = string.Empty;
                    _loginViewModel.IsError = false;
                });
                
                await dispatcher.InvokeAsync(() =>
                {
                    _dialogService.SplashScreen.SetStatus(SplashScreenState.CheckForUpdates);
                    _dialogService.SplashScreen.Show();
                });
                
                var update = await _updateService.CheckForUpdatesAsync();
                
                // A non-null update diverts startup into installation: the update screen replaces
                // the splash, its Progress callback is handed to the update service, and
                // StartAsync returns without authenticating.
                if (update is not null)
                {
                    await dispatcher.InvokeAsync(() =>
                    {
                        _updateService.Progress = _dialogService.UpdateScreen.Progress;
                        _dialogService.SplashScreen.Hide();
                        _dialogService.UpdateScreen.Show();
                    });
                    
                    // Subscribed before StartUpdateAsync so that, when the update service raises
                    // OnUpdateInstall, the update screen shows Updating at 0 progress and
                    // DestroyAsync tears down the services.
                    _updateService.OnUpdateInstall += async () =>
                    {
                        _dialogService.UpdateScreen.SetStatus(SplashScreenState.Updating);
                        _dialogService.UpdateScreen.Progress(0);
                        await DestroyAsync();
                    };
                    
                    _dialogService.UpdateScreen.SetStatus(SplashScreenState.DownloadingUpdates);
                    await _updateService.StartUpdateAsync(update);
                    _dialogService.UpdateScreen.Hide();
                    _started = false;
                    return;
                }
                
                await dispatcher.InvokeAsync(() =>
                {
                    _dialogService.SplashScreen.SetStatus(SplashScreenState.Authorizing);
                });

                // Stays null in IxroNor mode, so IxroNorAuthenticateAsync gets only the credential
                // arguments and the call service later receives empty IdToken and UniqueId
                // strings.
                AuthenticationResult? azureAuthResult = null;
                
                if (credentials.AuthMode == AppAuthMode.Azure)
                {
                    azureAuthResult = await _authService.AzureAuthenticateAsync();

                    if (azureAuthResult is null)
                    {
                        await dispatcher.InvokeAsync(() => _loginViewModel.ErrorMessage = "Azure authentication failed.");
                        _started = false;
                        return;
                    }
                }
                
                var authResult = await _authService.IxroNorAuthenticateAsync(azureAuthResult, credentials);

                // The failure message from the authentication result is shown on the login view
                // and _started is cleared so a new StartAsync call is accepted.
                if (!authResult.Value)
                {
                    await dispatcher.InvokeAsync(() => _loginViewModel.ErrorMessage = authResult.ErrorMessage);
                    _started = false;
                    return;
                }

                // Call center failures differ from authentication failures: instead of a login
                // error, a blocking warning box is shown and the whole application shuts down.
                var callCenterStarted = await _callService.StartAsync();

                if (!callCenterStarted)
                {
                    _logger.LogWarning("Call center connection failed.\nApplication will be closed.");
                    dispatcher.Invoke(() => MessageBox.Show(
                        "Call center connection failed.\nApplication will be closed.",
                        "Warning",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning));
                    _started = false;
                    await dispatcher.InvokeAsync(Application.Current.Shutdown);
                    return;
                }

                var callCenterAuthenticate = await _callService.AuthenticateAsync(azureAuthResult?.IdToken ?? string.Empty, azureAuthResult?.UniqueId ?? string.Empty);

                if (!callCenterAuthenticate)
                {
                    _logger.LogWarning("Call center authentication failed.\nApplication will be closed.");
                    dispatcher.Invoke(() => MessageBox.Show(
                        "Call center authentication failed.\nApplication will be closed.",
                        "Warning",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning));
                    _started = false;
                    await dispatcher.InvokeAsync(Application.Current.Shutdown);
                    return;
                }
                
                // Both login flags are set only after authentication and the call center
                // connection succeed, before the splash switches to Initializing.
                await SetIsLoggedIn();
                await SetIsIxroNorLoggedIn();
                
                await dispatcher.InvokeAsync(() => _dialogService.SplashScreen.SetStatus(SplashScreenState.Initializing));

                // Each service is started in sequence, so one that throws keeps the rest from
                // starting, and the exception reaches the caller after _started is cleared.
                await _schedulerService.StartAsync();
                
                await _signalRService.StartAsync();

                await _appStateService.StartAsync();

                await _callService.InitializeAsync();
                
                _incidentService.Start();
                
                _multiVideoStreamService.Start();

                _updateService.Start();

                _externalDependenciesChecker.Start();

                await _queueMonitorService.StartAsync(CancellationToken.None);

                _logger.LogInformation("Services initialized");
            }
            catch (Exception)
            {
                _started = false;
                throw;
            }
        }
        finally
        {
            await dispatcher.InvokeAsync(() =>
            {
                _dialogService.SplashScreen.Hide();
                _mainWindow.Title = _appInfoProvider.AppName;
            });
        }
    }

    /// <summary>
    /// Stops services starting with the queue monitor, which StartAsync starts last; incident
    /// videos are deleted after the video stream service is destroyed, and the exit analytics event
    /// is sent at the end. Steps run in sequence, so an exception skips every later step; it is
    /// logged and not rethrown, and _started is cleared regardless.
    /// </summary>
    public async Task DestroyAsync()
    {
        _logger.LogInformation("Destroy services...");
        
        try
        {
            await _queueMonitorService.StopAsync(CancellationToken.None);
            _externalDependenciesChecker.Dispose();
            _updateService.Destroy();
            _incidentService.Destroy();
            await _multiVideoStreamService.DestroyAsync();
            _incidentVideoStorageService.ClearIncidentVideos();
            await _callService.DestroyAsync();
            await _schedulerService.DestroyAsync();
            _appStateService.Destroy();
            await _signalRService.DestroyAsync();
            _analyticsTracker.TrackEvent(AnalyticsEventType.Exit);
            _logger.LogInformation("Services destroyed");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Destroying services failed.");
        }
        finally
        {
            _started = false;
        }
    }
    
    /// <summary>
    /// Both helpers set a flag on the main window's view model through the UI dispatcher, so the
    /// change happens on the window's thread.
    /// </summary>
    private async Task SetIsLoggedIn()
    {
        await Application.Current.Dispatcher.InvokeAsync(() => _mainWindow.GetViewModel<MainWindowViewModel>().IsLoggedIn = true);
    }

    private async Task SetIsIxroNorLoggedIn()
    {
        await Application.Current.Dispatcher.InvokeAsync(() => _mainWindow.GetViewModel<MainWindowViewModel>().IsIxroNorLoggedIn = true);
    }
}
