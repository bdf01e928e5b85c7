/*
 * Keeps a live collection of ticker notifications and decides which of them show right now, and
 * where. It reruns that decision on a timer and on location-call and logout events. Global
 * notifications are joined into one tab-separated line shown in the ticker window. When a location
 * is selected, that location's line goes to registered subscribers instead and the window is
 * hidden. Each refresh runs UpdateUI on the WPF dispatcher, and each notification's active span is
 * found by stepping its recurrence rule with times shifted by a time zone offset in hours.
 * StartAsync reads the global region, so the region service should have started first.
 */
using System.Collections.ObjectModel;
using System.Windows;
using AutoMapper;
using Ical.Net.DataTypes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Prism.Events;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.ViewModel;
using Jalvorix.Utils.Core.Helpers;
using Jalvorix.Utils.Core.Scheduling.Triggers.RRuleCalendar;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

class NotificationsService(
    NotificationsWindow window,
    ILogger<NotificationsService> logger,
    INotificationsClient notificationsClient,
    IOptions<TickerSettings> tickerSettings,
    IEventAggregator eventAggregator,
    ICallCenterService callCenterService,
    IRegionService regionService,
    ISignalRService signalRService,
    IRulesClient rulesClient,
    IAuthenticationService authenticationService,
    IMapper mapper,
    IApplicationInfoProvider appInfoProvider)
    : INotificationsService
{
    /// <summary>
    /// Passed to the SignalR updater as its target collection; UpdateUI filters it on the
    /// dispatcher thread.
    /// </summary>
    public ObservableCollection<TickerNotification> Notifications { get; } = [];

    private SubscriptionToken _locationCallEvent;
    private SubscriptionToken _logoutCompletedEvent;

    private Timer _timer;
    private Lot? _selectedLocation;
    /// <summary>
    /// Offset in hours for the selected location's time zone, falling back to the global offset
    /// when the location has none; CanBeDisplayedNow uses it only for notifications with a
    /// LocationId.
    /// </summary>
    private int _selectedLocationOffset;
    private int _globalNotificationsOffset;
    /// <summary>
    /// Last text pushed to the view model, so an unchanged ticker only re-shows the window instead
    /// of sending the same text again.
    /// </summary>
    private string _currentTicker = string.Empty;

    private SignalrCollectionUpdater<TickerNotification>? _notificationsSignalRUpdater;

    private readonly List<INotificationSubscriber> _notificationSubscribers = [];

    public async Task StartAsync()
    {
        logger.LogInformation("Starting notifications service...");

        // With no global region, no matching call center or no time zone, the global offset is 0.
        var callCenter = regionService.GlobalRegion != null ? callCenterService.CallCenters.FirstOrDefault(cc => cc.RegionId == regionService.GlobalRegion.Id) : null;
        _globalNotificationsOffset = callCenter == null || string.IsNullOrEmpty(callCenter.TimeZone) ? 0 : TimeZoneHelper.GetCurrentUtcOffset(callCenter.TimeZone);

        // A location call switches to location mode, recomputes the offset and refreshes at once
        // instead of waiting for the next tick.
        _locationCallEvent = eventAggregator.GetEvent<LocationCallEvent>().Subscribe(l =>
        {
            _selectedLocation = l.Lot;
            _selectedLocationOffset = _selectedLocation?.TimeZone != null ? TimeZoneHelper.GetCurrentUtcOffset(_selectedLocation.TimeZone) : _globalNotificationsOffset;
            OnTimerNotification(null);
        });

        // After logout the refresh hides the window, because UpdateUI checks IsLoggedIn first.
        _logoutCompletedEvent = eventAggregator.GetEvent<LogoutCompletedEvent>().Subscribe(() => OnTimerNotification(null));

        // The window belongs to the UI thread, so its view model is initialized through the
        // dispatcher.
        Application.Current.Dispatcher.Invoke(() => window.GetViewModel<NotificationsWindowViewModel>().Initialize(window, tickerSettings.Value));

        await GetNotifications();

        // First tick after 2 seconds, then every Interval seconds; the timer calls
        // OnTimerNotification on a thread-pool thread.
        _timer = new Timer(OnTimerNotification, null, 2000, tickerSettings.Value.Interval * 1000);

        logger.LogInformation("Notifications service started");
    }

    public void Destroy()
    {
        logger.LogInformation("Stopping notifications service...");

        _notificationsSignalRUpdater?.Dispose();
        _notificationsSignalRUpdater = null;
        _timer?.Dispose();
        eventAggregator.GetEvent<LocationCallEvent>().Unsubscribe(_locationCallEvent);
        eventAggregator.GetEvent<LogoutCompletedEvent>().Unsubscribe(_logoutCompletedEvent);

        _notificationSubscribers.Clear();

        logger.LogInformation("Notifications service stopped");
    }

    /// <summary>
    /// Returns to global mode; the location offset is left as is, since it only applies to
    /// notifications with a LocationId.
    /// </summary>
    public void ResetSelectedLocation()
    {
        _selectedLocation = null;
        OnTimerNotification(null);
    }

    /// <summary>
    /// Duplicates are ignored, so a subscriber gets each location ticker once per refresh.
    /// </summary>
    public void Subscribe(INotificationSubscriber subscriber)
    {
        if (!_notificationSubscribers.Contains(subscriber))
        {
            _notificationSubscribers.Add(subscriber);
        }
    }

    public void Unsubscribe(INotificationSubscriber subscriber)
    {
        if (_notificationSubscribers.Contains(subscriber))
        {
            _notificationSubscribers.Remove(subscriber);
        }
    }

    /// <summary>
    /// Marshals UpdateUI onto the dispatcher; while the app shuts down, Application.Current can be
    /// null and Invoke can throw TaskCanceledException, and both cases skip the refresh.
    /// </summary>
    private void OnTimerNotification(object? state)
    {
        try
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                UpdateUI();
            });
        }
        catch (TaskCanceledException)
        {
        }
    }

    private async Task GetNotifications()
    {
       _notificationsSignalRUpdater = await SignalrCollectionUpdater<TickerNotification>.CreateAsync(
            signalRService,
            rulesClient,
            appInfoProvider,
            mapper,
            Notifications,
            loadFunc: async () =>
            {
                logger.LogInformation("Fetching notifications");
                var notificationsResponse = await notificationsClient.GetNotificationsAsync();

                // A null Data yields an empty list; RepositoryVersion is handed back to the
                // updater with it.
                var notifications = notificationsResponse.Data?.ToList() ?? [];

                return (notifications, notificationsResponse.RepositoryVersion);
            },
            invalidateCollectionAction: () => Application.Current.Dispatcher.Invoke(UpdateUI),
            entityName: "Notification");
    }

    private void UpdateUI()
    {
        if (!authenticationService.IsLoggedIn)
        {
            window.Hide();

            return;
        }

        var isGlobal = _selectedLocation == null;

        // Global mode keeps IsGlobal notifications, location mode keeps those whose LocationId
        // equals the selected lot's Id, and both then pass through CanBeDisplayedNow.
        var notifications = Notifications.Where(n => isGlobal && n.IsGlobal || !isGlobal && n.LocationId.HasValue && n.LocationId == _selectedLocation?.Id).Where(CanBeDisplayedNow).ToList();

        var ticker = string.Join("\t", notifications.Select(n => n.TextToDisplay));

        // In location mode the window stays hidden and every subscriber gets the ticker, even when
        // it is empty.
        if (!isGlobal)
        {
            window.Hide();

            foreach (var subscriber in _notificationSubscribers)
            {
                subscriber.HandleNotification(ticker);
            }

            return;
        }
        
        // _currentTicker is not cleared here, so if the same text comes back later, the next
        // branch only re-shows the window.
        if (notifications.Count == 0)
        {
            window.Hide();

            return;
        }

        if (ticker == _currentTicker)
        {
            // WPF cannot show a window that has been closed, so Show is called only while the
            // window is still in the application's window list.
            if (Application.Current.Windows.Cast<Window>().Any(x => x == window))
            {
                window.Show();
            }

            return;
        }

        _currentTicker = ticker;

        window.GetViewModel<NotificationsWindowViewModel>().UpdateNotificationText(_currentTicker,true);

        if (Application.Current.Windows.Cast<Window>().Any(x => x == window))
        {
            window.Show();
        }
    }

    /// <summary>
    /// True when the current time lies strictly inside one occurrence of the recurrence, each
    /// occurrence lasting the configured start-to-end span.
    /// </summary>
    private bool CanBeDisplayedNow(TickerNotification notification)
    {
        if (!notification.IsActive) return false;

        // A missing start becomes MinValue plus 10 days, which leaves room for the 8-day step back
        // below; that step would be out of range on MinValue itself.
        var baseStartTime = notification.StartTime ?? DateTimeOffset.MinValue;
        if (baseStartTime == DateTimeOffset.MinValue)
        {
            baseStartTime = baseStartTime.AddDays(10);
        }

        var baseEndTime = notification.EndTime ?? DateTimeOffset.MinValue;
        // All-day notifications end one millisecond before midnight after their start date,
        // whatever EndTime holds.
        if (notification.IsAllDay)
        {
            baseEndTime = baseStartTime.Date.AddHours(24).AddMilliseconds(-1);
        }
        if (baseEndTime == DateTimeOffset.MinValue)
        {
            baseEndTime = baseEndTime.AddDays(10);
        }

        var offset = notification.LocationId != null ? _selectedLocationOffset : _globalNotificationsOffset;

        // With no rule, a single daily occurrence is checked.
        var rRule = new RecurrencePattern(string.IsNullOrWhiteSpace(notification.RecurrenceRule) ? "FREQ=DAILY;COUNT=1" : notification.RecurrenceRule);

        var rRuleEvaluator = new RRuleEvaluator(rRule, baseStartTime.AddHours(offset));

        // Stepping begins 8 days before the configured start and end; these and now are shifted by
        // the same offset hours, so the comparisons stay consistent.
        var startConfigurationDayStart = (baseStartTime.AddDays(-8)).AddHours(offset);
        var endConfigurationDayStart = (baseEndTime.AddDays(-8)).AddHours(offset);

        var occurrenceDuration = endConfigurationDayStart - startConfigurationDayStart;

        // Equal start and end, as when both are missing, give a 24-hour occurrence.
        if (occurrenceDuration == TimeSpan.Zero)
        {
            occurrenceDuration = new TimeSpan(24, 0, 0);
        }

        DateTimeOffset? occurrenceStart = startConfigurationDayStart;
        DateTimeOffset? occurrenceEnd = endConfigurationDayStart;

        var now = DateTime.UtcNow.AddHours(offset);

        // A positive COUNT caps how many occurrences are checked; null or 0 lets stepping go on
        // until an occurrence ends after now or the evaluator returns null.
        var occurrenceCount = rRule.Count;

        // Example: start S, end S+1h, no rule, so COUNT=1 and the duration is 1h. If the
        // evaluator's first time after S-8d is S, the single pass returns true only for now
        // between S and S+1h.
        while (now > occurrenceEnd && (rRule.Count is null or <= 0 || occurrenceCount > 0))
        {
            occurrenceStart = rRuleEvaluator.GetTimeAfter(occurrenceStart.Value);
            if (!occurrenceStart.HasValue) return false;

            occurrenceEnd = occurrenceStart.Value.Add(occurrenceDuration);
            // Strict comparisons, so a time exactly at an occurrence's start or end counts as
            // outside it.
            if (now > occurrenceStart && now < occurrenceEnd) return true;

            occurrenceCount--;
        }
        return false;
    }
}
