/*
 * Backs the main agent window with bindable title, logo, statistics icons and text, queue count,
 * connection warning and login state, all driven by Prism event aggregator events. The constructor
 * sets up every subscription except statistics, which Load adds, so statistics reach the view only
 * after Load has run. Logout is gated by _isLogoutEnabled, which incident window open and close
 * events toggle. Running logout resets local state at once, publishes LogoutEvent, and logs out on
 * a background task that then publishes LogoutCompletedEvent.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Prism.Commands;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.Common.Models;
using Jalvorix.Utils.Core.Helpers;

namespace Jalvorix.IxroNor.Agent.ViewModel;

public class MainWindowViewModel : ViewModelBase
{
    private readonly IEventAggregator _eventAggregator;
    private readonly ITimeProvider _timeProvider;
    private readonly ILocationService _locationService;
    private readonly IIncidentService _incidentService;
    private readonly IAuthenticationService _authService;
    private readonly IApplicationInfoProvider _appInfoProvider;
    private readonly IAnalyticsTrackerService _analyticsTracker;
    private readonly ICallService _callService;
    private bool _isLoggedIn;
    private int _callsInQueue;
    /// <summary>
    /// Starts true, so logout is available until an incident window opens; LogoutCommand's
    /// can-execute check reads it.
    /// </summary>
    private bool _isLogoutEnabled = true;
    private bool _isIxroNorLoggedIn;
    private bool _isPingError;
    private string _pingText;

    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public ImageSource Logo
    {
        get => _logo;
        set
        {
            _logo = value;
            OnPropertyChanged(nameof(Logo));
        }
    }

    public ImageSource HoldImage
    {
        get => _holdImage;
        set
        {
            _holdImage = value;
            OnPropertyChanged(nameof(HoldImage));
        }
    }

    public ImageSource LongestHoldImage
    {
        get => _longestHoldImage;
        set
        {
            _longestHoldImage = value;
            OnPropertyChanged(nameof(LongestHoldImage));
        }
    }

    public ImageSource AvgDurationImage
    {
        get => _avgDurationImage;
        set
        {
            _avgDurationImage = value;
            OnPropertyChanged(nameof(AvgDurationImage));
        }
    }

    public ImageSource AvgQueueImage
    {
        get => _avgQueueImage;
        set
        {
            _avgQueueImage = value;
            OnPropertyChanged(nameof(AvgQueueImage));
        }
    }

    public ImageSource AvgTotalDurationImage
    {
        get => _avgTotalDurationImage;
        set
        {
            _avgTotalDurationImage = value;
            OnPropertyChanged(nameof(AvgTotalDurationImage));
        }
    }

    public ImageSource AvgWrapUpImage
    {
        get => _avgWrapupImage;
        set
        {
            _avgWrapupImage = value;
            OnPropertyChanged(nameof(AvgWrapUpImage));
        }
    }

    public bool IsLoggedIn
    {
        get => _isLoggedIn;
        set
        {
            _isLoggedIn = value;
            OnPropertyChanged(nameof(IsLoggedIn));
        }
    }

    public string AvgQueue
    {
        get => _avgQueue;
        set
        {
            _avgQueue = value;
            OnPropertyChanged(nameof(AvgQueue));
        }
    }

    public string AvgDuration
    {
        get => _avgDuration;
        set
        {
            _avgDuration = value;
            OnPropertyChanged(nameof(AvgDuration));
        }
    }

    public string AvgWrapUp
    {
        get => _avgWrapUp;
        set
        {
            _avgWrapUp = value;
            OnPropertyChanged(nameof(AvgWrapUp));
        }
    }

    public string AvgTotalDuration
    {
        get => _avgTotalDuration;
        set
        {
            _avgTotalDuration = value;
            OnPropertyChanged(nameof(AvgTotalDuration));
        }
    }

    public string LongestQueue
    {
        get => _longestQueue;
        set
        {
            _longestQueue = value;
            OnPropertyChanged(nameof(LongestQueue));
        }
    }

    public int CallsInQueue
    {
        get => _callsInQueue;
        set
        {
            _callsInQueue = value;
            OnPropertyChanged(nameof(CallsInQueue));
        }
    }

    public bool IsIxroNorLoggedIn
    {
        get => _isIxroNorLoggedIn;
        set
        {
            _isIxroNorLoggedIn = value;
            OnPropertyChanged(nameof(IsIxroNorLoggedIn));
        }
    }

    public bool IsPingError
    {
        get => _isPingError;
        set
        {
            _isPingError = value;
            OnPropertyChanged(nameof(IsPingError));
        }
    }

    public string PingText
    {
        get => _pingText;
        set
        {
            _pingText = value;
            OnPropertyChanged(nameof(PingText));
        }
    }

    /// <summary>
    /// Initial values shown before Load runs; Title is set back to "Login" again on logout.
    /// </summary>
    private string _title = "Login";
    /// <summary>
    /// Points at the localhost customer folder until Load swaps in the folder for the configured
    /// domain.
    /// </summary>
    private ImageSource _logo = new BitmapImage(new Uri($"pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Customers/localhost/splash.png"));

    private ImageSource _holdImage = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/callsHolding.png"));
    private ImageSource _longestHoldImage = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/longestHold.png"));
    private ImageSource _avgDurationImage = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/avgDuration.png"));
    private ImageSource _avgQueueImage = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/avgQueue.png"));
    private ImageSource _avgTotalDurationImage = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/avgTotalDuration.png"));
    private ImageSource _avgWrapupImage = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/avgWrapup.png"));
    /// <summary>
    /// Statistics text reads "0s" until the first UpdateStatisticEvent arrives after Load.
    /// </summary>
    private string _avgQueue = "0s";
    private string _avgDuration = "0s";
    private string _avgWrapUp = "0s";
    private string _avgTotalDuration = "0s";
    private string _longestQueue = "0s";

    public MainWindowViewModel(
        IEventAggregator eventAggregator, 
        ITimeProvider timeProvider,
        ILocationService locationService,
        IIncidentService incidentService,
        IAuthenticationService authService,
        IApplicationInfoProvider appInfoProvider,
        IAnalyticsTrackerService analyticsTracker,
        ICallService callService)
    {
        _eventAggregator = eventAggregator;
        _timeProvider = timeProvider;
        _locationService = locationService;
        _incidentService = incidentService;
        _authService = authService;
        _appInfoProvider = appInfoProvider;
        _analyticsTracker = analyticsTracker;
        _callService = callService;

        // The can-execute delegate reads _isLogoutEnabled each time it is queried, so bound
        // controls see a change of that field only after RaiseCanExecuteChanged.
        LogoutCommand = new ErrorHandlingDelegateCommand(ExecuteLogout, () => _isLogoutEnabled);
        
        // Logout is disabled while an incident window is open, and closing the window enables it
        // again.
        _eventAggregator.GetEvent<OpenIncidentWindowEvent>().Subscribe(() =>
        {
            RefreshLogoutAvailability(false);
        });
        
        _eventAggregator.GetEvent<CloseIncidentWindowEvent>().Subscribe(() =>
        {
            RefreshLogoutAvailability(true);
        });
        
        // A forced logout runs the same command path as a user logout and then informs the agent.
        // When args.Message is null, a default text is built instead. A null RemoteLoggedClient
        // leaves the name and sip parts empty, because null interpolates as an empty string.
        _eventAggregator.GetEvent<DoLogoutEvent>().Subscribe(args =>
        {
            LogoutCommand?.Execute(null);
            var message = args.Message ?? $"The agent was logged out automatically because agent '{args.RemoteLoggedClient?.WindowsUserName}' (sip {args.RemoteLoggedClient?.SkypeLogin}) was logged on another machine.";
                        
            // Invoke is synchronous, so the publishing thread waits until the agent dismisses the
            // message box. The box is shown on the UI thread and owned by the main window.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBox.Show(App.Current.MainWindow, message, _appInfoProvider.AppName, MessageBoxButton.OK, MessageBoxImage.Information);
            });
        });

        // The queue count source is picked once, at construction. UnifiedX call centers listen to
        // CallsInQueueUpdateIU and every other type listens to CallsInQueueChanged; both handlers
        // just copy the count.
        if (_appInfoProvider.CallCenterType == CCType.UnifiedX)
            _eventAggregator.GetEvent<CallsInQueueUpdateIU>().Subscribe(callsCount =>
            {
                CallsInQueue = callsCount;
            });
        else
            _eventAggregator.GetEvent<CallsInQueueChanged>().Subscribe(callsCount =>
            {
                CallsInQueue = callsCount;
            });

        // Checks run in priority order and the first failing one sets the text: network, then the
        // IxroNor API, then the call center API. For example, with the network up and the IxroNor
        // API down, the IxroNor message shows even if CC4ALL is also down. A null pingData makes
        // each test null == false, which is false, so the else branch clears the warning.
        _eventAggregator.GetEvent<PingEvent>().Subscribe((pingData) =>
        {
            if (pingData?.IsNetworkAvailable == false)
            {
                PingText = "Your internet connection appears to be too weak. Please check your network.";
                IsPingError = true;
            }
            else if (pingData?.IsIxroNorApiAvailable == false)
            {
                PingText = "IxroNor is temporarily unavailable.";
                IsPingError = true;
            }
            else if (pingData?.IsCallCenterApiAvailable == false)
            {
                PingText = "CC4ALL service is temporarily unavailable.";
                IsPingError = true;
            }
            else
            {
                PingText = string.Empty;
                IsPingError = false;
            }
        });
    }

    /// <summary>
    /// Fills in the title and the customer logo from application info and starts listening for
    /// statistics. Each call adds another statistics subscription, so calling Load again makes
    /// every update be applied once more.
    /// </summary>
    public void Load()
    {
        // Produces "<AppName> ©<year> v<Version>", with the year taken from the injected time
        // provider rather than the system clock directly.
        Title = $"{_appInfoProvider.AppName} ©{_timeProvider.Now.Year} v{_appInfoProvider.Version}";
            Logo = new BitmapImage(new Uri($"pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Customers/{_appInfoProvider.Domain}/splash.png"));

        // Each update formats all five values with TimeHelper.MinSeconds and replaces all five
        // text properties together.
        _eventAggregator.GetEvent<UpdateStatisticEvent>().Subscribe((stats) =>
        {
            AvgQueue = TimeHelper.MinSeconds(stats.AvgQueue);
            AvgDuration = TimeHelper.MinSeconds(stats.AvgDuration);
            AvgWrapUp = TimeHelper.MinSeconds(stats.AvgWrapUp);
            AvgTotalDuration = TimeHelper.MinSeconds(stats.AvgTotalDuration);
            LongestQueue = TimeHelper.MinSeconds(stats.LongestQueue);
        });
    }

    /// <summary>
    /// The property is expression-bodied, so each read creates a new command instance. The
    /// analytics event is tracked after the window has been asked to show.
    /// </summary>
    public ICommand LocationDirectoryCommand =>
        new ErrorHandlingDelegateCommand(() =>
        {
            _locationService.ShowWindow();
            _analyticsTracker.TrackEvent(AnalyticsEventType.LocationDirectoryOpen);
        });

    public ICommand CallHistoryCommand => new ErrorHandlingDelegateCommand(() =>
    {
        _incidentService.ShowHistory();
        _analyticsTracker.TrackEvent(AnalyticsEventType.CallHistoryOpen);
    });

    public ICommand LogoutCommand { get; }

    /// <summary>
    /// UI state is reset synchronously, and LogoutEvent is published without waiting for the server
    /// logout. LogoutCompletedEvent follows only after LogoutAsync finishes. If LogoutAsync throws,
    /// the completion event is not published and the exception goes to LogExceptions.
    /// </summary>
    private void ExecuteLogout()
    {
        IsLoggedIn = false;
        Title = "Login";

        Task.Run(async () =>
        {
            await _authService.LogoutAsync();
            _eventAggregator.GetEvent<LogoutCompletedEvent>().Publish();
        }).LogExceptions();
        
        _eventAggregator.GetEvent<LogoutEvent>().Publish();
    }

    /// <summary>
    /// The flag changes at once, but the can-execute notification is queued on the UI dispatcher
    /// with BeginInvoke. It is raised on the UI thread whatever thread published the incident
    /// event, and bound controls update only after this method has returned.
    /// </summary>
    private void RefreshLogoutAvailability(bool isLogoutEnabled)
    {
        _isLogoutEnabled = isLogoutEnabled;
        App.Current.Dispatcher.BeginInvoke((() =>
        {
            (LogoutCommand as ErrorHandlingDelegateCommand)?.RaiseCanExecuteChanged();
        }));
    }

    /// <summary>
    /// Token cache clearing runs on the thread pool, so the command returns at once, and any
    /// failure goes to LogExceptions.
    /// </summary>
    public ICommand ClearCacheCommand => new ErrorHandlingDelegateCommand(() =>
        {
            Task.Run(() => CacheHelper.ClearTokenCache()).LogExceptions();
        });
}
