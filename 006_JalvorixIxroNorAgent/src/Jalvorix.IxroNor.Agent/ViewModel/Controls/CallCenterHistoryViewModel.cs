/*
 * Shows the agent's call history in a grid, filtered by a time window, and lets the agent open an
 * incident window for a selected call. A refresh publishes a HistoryRequestEvent covering the last
 * year and sets IsLoading. The RefreshHistoryEvent handler acts only while IsLoading is set: it
 * stores the incidents, fetches calls, links each call to a matching incident and refilters.
 * Changing the time frame or the From/To bounds refilters the cached calls without fetching again.
 * Column visibility follows the selected HistoryColumns once a grid is attached.
 */
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Common;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.Controls.Common;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;
using Jalvorix.IxroNor.CC4All.Helpers;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Call = Jalvorix.IxroNor.Agent.Model.Call;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

public class CallCenterHistoryViewModel : ViewModelBase
{
    /// <summary>
    /// Incidents from the last RefreshHistoryEvent, used only to fill each call's IncidentId.
    /// </summary>
    private List<History> _allIncidents = new List<History>();
    /// <summary>
    /// Every call from the last fetch; GridCalls is the subset inside From..To.
    /// </summary>
    private List<CallItemViewModel> _allCalls = new List<CallItemViewModel>();
    private List<CallItemViewModel> _gridData = new List<CallItemViewModel>();

    private readonly IEventAggregator _eventAggregator;
    private readonly ITimeProvider _timeProvider;
    private readonly Func<ConfigureHistoryDialog> _configureHistoryDialogFactory;
    private readonly ICallCenterHistoryGridSettingsService _settingsService;
    private readonly ILocationService _locationService;
    private readonly CallSessionHelper _callSessionHelper;
    private readonly ICc4AllExtendedService _cc4AllExtendedService;
    private readonly ILocationIncidentWindowStateProvider _locationIncidentWindowStateProvider;
    private readonly IWpfNotificationsService _notificationsService;
    private RefreshHistoryEvent _refreshHistoryEvent;
    private SubscriptionToken _subscriptionToken;
    private SubscriptionToken _incidentSaved;
    private ItemsGridUserControl _dataGrid;
    private bool _isLoading;
    private int _itemsPerPage = 20;
    private bool _paginationVisibility = false;
    private bool _isConfigurationApplied;
    private List<HistoryColumnViewModel> _historyColumns;
    private CallItemViewModel _selectedCall;
    private bool _hasNoRecords;
    private string _availablePeriodText = string.Empty;
    private FilterTimeFrame _selectedTimeFrame = FilterTimeFrame.Today;
    /// <summary>
    /// Set while UpdateTimeRange writes From and To, so those setters neither switch to Custom nor
    /// refilter midway.
    /// </summary>
    private bool _isFilterChanging;
    private DateTime _from;
    private DateTime _to;

    /// <summary>
    /// Setting the grid applies the current column selection at once, so grid and HistoryColumns
    /// may arrive in either order.
    /// </summary>
    public ItemsGridUserControl DataGrid
    {
        get => _dataGrid;
        set
        {
            _dataGrid = value;
            UpdateColumns();
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            _isLoading = value;
            OnPropertyChanged(nameof(IsLoading));
        }
    }

    public int ItemsPerPage
    {
        get => _itemsPerPage;
        set
        {
            _itemsPerPage = value;
            OnPropertyChanged(nameof(ItemsPerPage));
        }
    }

    public bool PaginationVisible
    {
        get => _paginationVisibility;
        set
        {
            _paginationVisibility = value;
            OnPropertyChanged(nameof(PaginationVisible));
        }
    }

    public bool IsConfigurationApplied
    {
        get => _isConfigurationApplied;
        set
        {
            _isConfigurationApplied = value;
            OnPropertyChanged(nameof(IsConfigurationApplied));
        }
    }

    /// <summary>
    /// Also raises HasNoRecords so bindings on either property update together.
    /// </summary>
    public List<CallItemViewModel> GridCalls
    {
        get => _gridData;
        private set
        {
            _gridData = value;
            OnPropertyChanged(nameof(GridCalls));
            OnPropertyChanged(nameof(HasNoRecords));
        }
    }
        
    /// <summary>
    /// Reapplies visibility to the attached grid before notifying.
    /// </summary>
    public List<HistoryColumnViewModel> HistoryColumns
    {
        get => _historyColumns;
        set
        {
            _historyColumns = value;
            UpdateColumns();
            OnPropertyChanged(nameof(HistoryColumns));
        }
    }

    public CallItemViewModel SelectedCall
    {
        get => _selectedCall;
        set
        {
            _selectedCall = value;
            OnPropertyChanged(nameof(SelectedCall));
            // Adding an incident depends on the selected call, so the command's enabled state is
            // re-evaluated on every selection.
            AddIncidentCommand.RaiseCanExecuteChanged();
        }
    }

    public bool HasNoRecords
    {
        get => _hasNoRecords; 
        set
        {
            _hasNoRecords = value;
            OnPropertyChanged(nameof(HasNoRecords));
        }
    }

    public string AvailablePeriodText
    {
        get => _availablePeriodText;
        set
        {
            _availablePeriodText = value;
            OnPropertyChanged(nameof(AvailablePeriodText));
        }
    }

    /// <summary>
    /// A manual edit marks the frame as Custom and refilters; edits made by UpdateTimeRange skip
    /// both steps.
    /// </summary>
    public DateTime From
    {
        get => _from;
        set
        {
            _from = value;
            OnPropertyChanged(nameof(From));
            if (!_isFilterChanging)
            {
                _selectedTimeFrame = FilterTimeFrame.Custom;
                OnPropertyChanged(nameof(SelectedTimeFrame));
                UpdateCalls();
            }
        }
    }

    public DateTime To
    {
        get => _to;
        set
        {
            _to = value;
            OnPropertyChanged(nameof(To));
            if (!_isFilterChanging)
            {
                _selectedTimeFrame = FilterTimeFrame.Custom;
                OnPropertyChanged(nameof(SelectedTimeFrame));
                UpdateCalls();
            }
        }
    }

    public List<FilterTimeFrame> AvailableTimeFrames { get; private set; }

    /// <summary>
    /// Picking a preset recomputes From/To from the current local time and refilters;
    /// UpdateTimeRange guards the bound setters so this filters only once.
    /// </summary>
    public FilterTimeFrame SelectedTimeFrame
    {
        get => _selectedTimeFrame;
        set
        {
            _selectedTimeFrame = value;
            OnPropertyChanged(nameof(SelectedTimeFrame));
            if (!_isFilterChanging)
            {
                UpdateTimeRange();
                UpdateCalls();
            }
        }
    }
        
    /// <summary>
    /// Opens the column dialog, and only when it returns true takes its columns and saves them on a
    /// background task. The cast requires the injected settings service to be a
    /// CallCenterHistoryGridSettingsService, otherwise it throws InvalidCastException.
    /// </summary>
    public ICommand ConfigureColumnsCommand => new ErrorHandlingDelegateCommand(() =>
    {
        var dialog = _configureHistoryDialogFactory();
        var viewModel = new ConfigureHistoryDialogViewModel(HistoryColumns, dialog,
            (CallCenterHistoryGridSettingsService)_settingsService);
        dialog.DataContext = viewModel;
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        IsConfigurationApplied = false;
        HistoryColumns = viewModel.HistoryColumns.ToList();
        Task.Run(() => _settingsService.SaveCurrentSettingsToFile(HistoryColumns)).LogExceptions();
    });

    public ICommand ApplyColumnsConfigurationCommand => new ErrorHandlingDelegateCommand(() =>
    {
        IsConfigurationApplied = false;
    });

    public DelegateCommand AddIncidentCommand { get; set; }

    public CallCenterHistoryViewModel(
        IEventAggregator eventAggregator,
        ITimeProvider timeProvider,
        Func<ConfigureHistoryDialog> configureHistoryDialogFactory,
        ICallCenterHistoryGridSettingsService settingsService,
        ICc4AllExtendedService cc4AllExtendedService,
        ILocationService locationService,
        CallSessionHelper callSessionHelper,
        ILocationIncidentWindowStateProvider locationIncidentWindowStateProvider,
        IWpfNotificationsService notificationsService)
    {
        _eventAggregator = eventAggregator;
        _timeProvider = timeProvider;
        _configureHistoryDialogFactory = configureHistoryDialogFactory;
        _settingsService = settingsService;
        _cc4AllExtendedService = cc4AllExtendedService;
        _locationService = locationService;
        _callSessionHelper = callSessionHelper;
        _locationIncidentWindowStateProvider = locationIncidentWindowStateProvider;
        _notificationsService = notificationsService;
        _historyColumns = new List<HistoryColumnViewModel>();
        // Custom is offered but has no computed range, so UpdateTimeRange leaves the bounds
        // unchanged when GetTimeRange returns null.
        AvailableTimeFrames = new[]
        {
            FilterTimeFrame.Custom,
            FilterTimeFrame.Today,
            FilterTimeFrame.Yesterday,
            FilterTimeFrame.CurrentWeek,
            FilterTimeFrame.LastWeek,
            FilterTimeFrame.CurrentMonth,
            FilterTimeFrame.LastMonth
        }.ToList();
        // Goes through the setter, so From/To get today's range and an initial filter runs over
        // the still-empty call list.
        SelectedTimeFrame = FilterTimeFrame.Today;
        AddIncidentCommand = new ErrorHandlingDelegateCommand(OnAddIncident, CanAddIncident);
    }

    /// <summary>
    /// Loads default columns only on first use, then subscribes to history results and incident
    /// saves. Call Unload to drop both subscriptions.
    /// </summary>
    public void Load()
    {
        if (!HistoryColumns.Any())
        {
            HistoryColumns = _settingsService.GetAllFields(new List<Field>());
        }

        _refreshHistoryEvent = _eventAggregator.GetEvent<RefreshHistoryEvent>();
        _subscriptionToken = _refreshHistoryEvent.Subscribe(args =>
        {
            // Results are ignored unless a refresh is in progress; IsLoading is set by
            // RefreshHistoryUiCommand and cleared in the finally below, so each request is
            // processed once.
            if (!IsLoading)
            {
                return;
            }

            // Runs on the UI thread because the handler assigns bound properties and the grid
            // list.
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    // A null History payload becomes an empty list, so calls simply get no
                    // IncidentId.
                    _allIncidents = args.History?.Cast<History>().ToList() ?? new List<History>();
                    var callHistory = await _cc4AllExtendedService.GetCallHistoryAsync(1, 1000);
                    var calls = new List<ICallHistoryItem>();

                    if (callHistory?.Calls != null)
                    {
                        calls.AddRange(callHistory.Calls.ToArray());
                    }

                    // A call's IncidentId comes from the first incident whose SessionId or CallId
                    // equals the call's SessionId. Missing nullable flags become false.
                    _allCalls = calls.Select(call => new CallItemViewModel
                    {
                        Id = call.Id,
                        CallTime = call.CallTime?.DateTime,
                        CallTimeEnd = call.CallTimeEnd?.DateTime,
                        ContactId = call.ContactId,
                        ContactName = call.ContactName,
                        ContactNumber = call.ContactNumber,
                        Handled = call.Handled ?? false,
                        HandlingTime = call.HandlingTime?.DateTime,
                        IsCallback = call.IsCallback ?? false,
                        IsIncomingCall = call.IsIncomingCall ?? false,
                        IsMissing = call.IsMissing ?? false,
                        QueueId = call.QueueId,
                        QueueName = call.QueueName,
                        SessionId = call.SessionId,
                        IncidentId = _allIncidents
                            .FirstOrDefault(incident => incident.SessionId == call.SessionId || incident.CallId == call.SessionId)?.Id
                    }).ToList();

                    // Reports the span of all fetched calls, not only those in the current window;
                    // with no timestamps the text is cleared.
                    var timestamps = _allCalls.Where(call => call.CallTime != null).Select(call => call.CallTime.Value).ToList();
                    AvailablePeriodText = timestamps.Any() ? $"Calls are available from {timestamps.Min():yyyy/dd/MM hh:mm:ss tt} to {timestamps.Max():yyyy/dd/MM hh:mm:ss tt}" : string.Empty;

                    UpdateCalls();
                }
                finally
                {
                    IsLoading = false;
                }
            });
        });

        // A saved incident may link to a listed call, so the whole history is re-requested to
        // refresh the IncidentId links.
        _incidentSaved = _eventAggregator.GetEvent<IncidentSavedEvent>().Subscribe(incident =>
        {
            // Call refresh handler
            RefreshHistoryUiCommand.Execute(1);
        });
    }
        
    /// <summary>
    /// Drops both subscriptions and resets the loading and error state so a later Load starts
    /// clean.
    /// </summary>
    public void Unload()
    {
        _eventAggregator.GetEvent<IncidentSavedEvent>()?.Unsubscribe(_incidentSaved);
        _refreshHistoryEvent?.Unsubscribe(_subscriptionToken);
        PaginationVisible = false;
        IsLoading = false;
        IsError = false;
        ErrorMessage = "";
    }
        
    private bool CanAddIncident()
    {
        // Enabled only for a selected call that has no linked incident yet.
        return _selectedCall != null && !_selectedCall.IsIncidentLinked;
    }

    /// <summary>
    /// Builds a manual Call from the selected row and either publishes it with a resolved location
    /// or opens the location window for it.
    /// </summary>
    private async Task OnAddIncident()
    {
        // Checks run in order: opening disabled gives a warning, and an already open window gives
        // an error; both stop before a Call is built.
        if (!_locationIncidentWindowStateProvider.IsOpeningEnabled)
        {
            _notificationsService.Warning("Call window opening disabled while call ringing.");
            return;
        }

        if (_locationIncidentWindowStateProvider.IsOpened)
        {
            _notificationsService.Error("Call window is already open. Only one call window is allowed.");
            return;
        }

        // Start and accept times both take CallTime, and end and wrap-up times both take
        // CallTimeEnd. CallCenter is the lowercase name of the current call-center type.
        var call = new Call
        {
            SessionId = SelectedCall.SessionId,
            CallerName = SelectedCall.ContactName,
            CallerUri = SelectedCall.ContactNumber,
            Started = SelectedCall.CallTime ?? null,
            Accepted = SelectedCall.CallTime ?? null,
            Ended = SelectedCall.CallTimeEnd ?? null,
            WrappedUp = SelectedCall.CallTimeEnd ?? null,
            CallCenter = _callSessionHelper.CallCenterType.ToString().ToLower(),
            IsManualCall = true
        };

        var resolvedLocationResult = await _locationService.ResolveLocation(call);
        // A resolved location goes out as a LocationCallEvent; otherwise the window is shown for
        // the bare call.
        if (resolvedLocationResult != null)
        {
            _eventAggregator.GetEvent<LocationCallEvent>().Publish(resolvedLocationResult);
            return;
        }

        // ShowWindow is marshalled to the UI thread because this method resumes after an await.
        Application.Current.Dispatcher.Invoke(() =>
        {
            _locationService.ShowWindow(call);
        });
    }

    /// <summary>
    /// Filters the cached calls to From..To inclusive without fetching. An inverted range sets an
    /// error and leaves the grid as it was.
    /// </summary>
    private void UpdateCalls()
    {
        if (From > To)
        {
            IsError = true;
            ErrorMessage = "Incorrect interval";
            return;
        }
        IsError = false;
        ErrorMessage = "";

        IsLoading = true;
        try
        {
            // Calls with a null CallTime are dropped because lifted comparisons with null yield
            // false. For example, with From at 00:00 and To at 23:59 today, a call at 10:00 today
            // is kept.
            GridCalls = _allCalls
                .Where(item => item.CallTime >= From && item.CallTime <= To)
                .ToList();

            HasNoRecords = !_gridData.Any();

            // The pager is hidden whenever the filtered list is empty.
            PaginationVisible = !HasNoRecords;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Requests up to 1000 items from the last year, newest first, in UTC; the From..To window is
    /// applied locally once the data arrives.
    /// </summary>
    public ICommand RefreshHistoryUiCommand => new ErrorHandlingDelegateCommand(() =>
    {
        IsLoading = true;
        var filters = new List<FilteringInfo>();

        var sorting = new List<SortingInfo> { new SortingInfo { Field = "CallTime", Dir = "desc" } };
        // Request calls and incidents from the last year and filter by From-To range.
        var now = _timeProvider.Now;
        _eventAggregator.GetEvent<HistoryRequestEvent>().Publish(new HistoryRequestEventArgs
        {
            From = now.UtcDateTime.AddYears(-1),
            To = now.UtcDateTime,
            Skip = 0,
            Limit = 1000,
            LotId = 0,
            ColumnFilters = filters,
            ColumnSorts = sorting,
            DynamicFields = new List<Field>()
        });
    });

    /// <summary>
    /// Columns after the first are shown only when a history column with the same binding path,
    /// compared case-insensitively, is selected. Columns with no match are hidden.
    /// </summary>
    private void UpdateColumns()
    {
        if (DataGrid == null)
        {
            return;
        }

        // The first column is skipped, so its visibility is never changed here.
        foreach (var item in DataGrid.Columns.Cast<GridViewDataColumn>().Skip(1))
        {
            var column = _historyColumns.FirstOrDefault(col =>
                col.Path.Equals(item.DataMemberBinding.Path.Path, StringComparison.InvariantCultureIgnoreCase));
            item.IsVisible = column?.IsSelected ?? false;
        }
    }

    /// <summary>
    /// Writes both bounds under _isFilterChanging so the grid is filtered once with the new range
    /// by the caller.
    /// </summary>
    private void UpdateTimeRange()
    {
        var range = SelectedTimeFrame.GetTimeRange(_timeProvider.Now.LocalDateTime);
        if (range == null)
        {
            return;
        }

        _isFilterChanging = true;
        From = range.Value.FromDate;
        To = range.Value.ToDate;
        _isFilterChanging = false;
    }

    /// <summary>
    /// A grid row for one call, flattened from ICallHistoryItem with nullable flags already
    /// defaulted.
    /// </summary>
    public class CallItemViewModel
    {
        public string Id { get; set; }

        public string SessionId { get; set; }

        public string ContactId { get; set; }

        public string ContactName { get; set; }

        public string ContactNumber { get; set; }

        public string QueueId { get; set; }

        public string QueueName { get; set; }

        public bool Handled { get; set; }

        public DateTime? CallTime { get; set; }

        public DateTime? CallTimeEnd { get; set; }

        public bool IsIncomingCall { get; set; }

        public bool IsMissing { get; set; }

        public bool IsCallback { get; set; }

        public DateTime? HandlingTime { get; set; }

        public long? IncidentId { get; set; }

        /// <summary>
        /// True once a matching incident was found during load, which disables adding another.
        /// </summary>
        public bool IsIncidentLinked => IncidentId != null;
    }
}
