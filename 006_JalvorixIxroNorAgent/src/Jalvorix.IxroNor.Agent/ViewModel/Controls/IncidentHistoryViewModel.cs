using Prism.Commands;
using Prism.Events;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using System;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    /// <summary>
    /// Requests history by publishing HistoryRequestEvent and receives the page back through
    /// RefreshHistoryEvent. Load and Unload must be paired so handlers and subscriptions are added
    /// and removed once each.
    /// </summary>
    public class IncidentHistoryViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IIncidentClient _client;
        private readonly IWpfNotificationsService _wpfNotifications;
        private readonly ITimeProvider _timeProvider;
        private readonly Func<ConfigureHistoryDialog> _configureHistoryDialogFactory;
        private readonly IRulesService _rulesService;
        private readonly ICallHistoryGridSettingsService _settingsService;
        private List<object> _allHistory = new List<object>();
        private RefreshHistoryEvent _refreshHistoryEvent;
        private SubscriptionToken _subscriptionToken;
        private int _itemsPerPage = 20;
        private CallHistoryPagedCollectionView _callHistoryPagedCollectionView;
        private bool _isLoading;
        private DateTime _from;
        private DateTime _to;
        private Lot _lot;
        private readonly IEnumerable<int> _availablePageSizes = new int[] { 1, 5, 10, 15, 20, 25, 50, 100, 250, 500 };
        private bool _paginationVisibility;
        private string _selectedTimeFrame = TimeFrames.Today;
        private bool _isTrackingRangeChangeEnabled = true;
        private bool _isConfigurationApplied;
        private List<HistoryColumnViewModel> _historyColumns;
        private object _selectedHistory;
        private List<TimeFrameInfo> _availableTimeFrames = new List<TimeFrameInfo>();

        public class TimeFrameInfo : ViewModelBase
        {
            private readonly IncidentHistoryViewModel _dataContext;
            private string _type;

            public string Type
            {
                get => _type;
                set
                {
                    _type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }

            /// <summary>
            /// The Custom entry is only listed while it is the selected frame. It is reached by
            /// editing From or To, not by picking it.
            /// </summary>
            public bool IsVisible => Type != TimeFrames.Custom || _dataContext.SelectedTimeFrame == TimeFrames.Custom;

            public void NotifyVisibility()
            {
                OnPropertyChanged(nameof(IsVisible));
            }

            public TimeFrameInfo(IncidentHistoryViewModel dataContext)
            {
                _dataContext = dataContext;
            }
        }

        private static class TimeFrames
        {
            public const string Custom = "Custom";
            public const string Today = "Today";
            public const string Yesterday = "Yesterday";
            public const string CurrentWeek = "Current week";
            public const string LastWeek = "Last week";
            public const string CurrentMonth = "Current month";
            public const string LastMonth = "Last month";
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

        public DateTime From
        {
            get => _from;
            set
            {
                _from = value;
                OnPropertyChanged(nameof(From));

                // UpdateHistoryTimeRange clears this flag while it sets the range, so a preset
                // frame is not turned into Custom and no extra refresh runs.
                if (!_isTrackingRangeChangeEnabled)
                {
                    return;
                }

                // For Custom, UpdateHistoryTimeRange matches no case, so the user's From and To
                // are kept.
                SelectedTimeFrame = TimeFrames.Custom;

                RefreshHistoryCommand?.Execute(1);
            }
        }

        public DateTime To
        {
            get => _to;
            set
            {
                _to = value;
                OnPropertyChanged(nameof(To));

                if (!_isTrackingRangeChangeEnabled)
                {
                    return;
                }

                SelectedTimeFrame = TimeFrames.Custom;

                RefreshHistoryCommand?.Execute(1);
            }
        }

        public Lot Lot
        {
            get => _lot;
            set
            {
                _lot = value;
                OnPropertyChanged(nameof(Lot));
            }
        }

        public int ItemsPerPage { get => _itemsPerPage; set { _itemsPerPage = value; OnPropertyChanged(nameof(ItemsPerPage)); } }

        public bool PaginationVisible { get => _paginationVisibility; set { _paginationVisibility = value; OnPropertyChanged(nameof(PaginationVisible)); } }

        public bool IsConfigurationApplied
        {
            get => _isConfigurationApplied; set
            {
                _isConfigurationApplied = value;
                OnPropertyChanged(nameof(IsConfigurationApplied));
            }
        }
        public CallHistoryPagedCollectionView DataView
        {
            get => _callHistoryPagedCollectionView; set
            {
                _callHistoryPagedCollectionView = value;
                OnPropertyChanged(nameof(DataView));
            }
        }
        public List<HistoryColumnViewModel> HistoryColumns
        {
            get => _historyColumns; set
            {
                _historyColumns = value;
                OnPropertyChanged(nameof(HistoryColumns));
            }
        }

        public object SelectedHistory
        {
            get => _selectedHistory; set
            {
                _selectedHistory = value;
                OnPropertyChanged(nameof(SelectedHistory));
                // Add comment is only available while a row is selected.
                AddCommentCommand.RaiseCanExecuteChanged();
            }
        }

        public IEnumerable<int> AvailablePageSizes => _availablePageSizes;

        public string SelectedTimeFrame
        {
            get => _selectedTimeFrame; set
            {
                _selectedTimeFrame = value;
                OnPropertyChanged(nameof(SelectedTimeFrame));

                // Recomputes and refreshes for preset frames first, then updates the Custom
                // entry's visibility, which depends on the new value.
                UpdateHistoryTimeRange();

                AvailableTimeFrames.ForEach(timeFrame => timeFrame.NotifyVisibility());
            }
        }

        private bool? _hasNoRecords;
        public bool? HasNoRecords { get => _hasNoRecords; set { _hasNoRecords = value; OnPropertyChanged(nameof(HasNoRecords)); } }

        /// <summary>
        /// Ranges are local time. DayOfWeek counts Sunday as 0, so weeks start on Sunday. On a
        /// Wednesday, CurrentWeek starts 3 days back at 00:00. LastWeek ends Saturday 23:59:59.999
        /// and starts 6 days earlier at 00:00. On the 15th, CurrentMonth starts 14 days back, on
        /// the 1st. For LastMonth, To is the last millisecond of the previous month. Going back
        /// To.Day days and adding 1 ms gives the 1st of that month at 00:00. Yesterday ends at
        /// midnight minus 1 ms.
        /// </summary>
        private void UpdateHistoryTimeRange(bool withRefresh = true)
        {
            // Cleared inside try/finally so tracking is restored even if a setter throws.
            _isTrackingRangeChangeEnabled = false;

            try
            {
                var now = _timeProvider.Now.LocalDateTime;

                switch (SelectedTimeFrame)
                {
                    case TimeFrames.Today:
                        {
                            To = now;
                            From = To.Date;

                            break;
                        }

                    case TimeFrames.Yesterday:
                        {
                            To = now.Date.AddMilliseconds(-1);
                            From = To.Date;

                            break;
                        }

                    case TimeFrames.CurrentWeek:
                        {
                            To = now;
                            From = (To.AddDays(-(int)To.DayOfWeek)).Date;

                            break;
                        }

                    case TimeFrames.LastWeek:
                        {
                            To = (now.AddDays(-(int)now.DayOfWeek)).Date.AddMilliseconds(-1);
                            From = (To.AddDays(-6)).Date;

                            break;
                        }

                    case TimeFrames.CurrentMonth:
                        {
                            To = now;
                            From = (To.AddDays(-To.Day + 1)).Date;
                            break;
                        }

                    case TimeFrames.LastMonth:
                        {
                            To = (now.AddDays(-now.Day + 1)).Date.AddMilliseconds(-1);
                            From = (To.AddDays(-To.Day)).AddMilliseconds(1);
                            break;
                        }
                }
            }
            finally
            {
                _isTrackingRangeChangeEnabled = true;
            }

            // RefreshHistoryCommand passes false here so it can recompute the range without
            // calling itself again.
            if (withRefresh)
            {
                RefreshHistoryCommand?.Execute(1);
            }
        }

        public List<TimeFrameInfo> AvailableTimeFrames
        {
            get => _availableTimeFrames; set
            {
                _availableTimeFrames = value;
                OnPropertyChanged(nameof(AvailableTimeFrames));
            }
        }

        public RadGridView Grid { get; set; }

        /* Commands */
        public ICommand OnSortedCommand { get; set; }
        public ICommand OnFilteredCommand { get; set; }
        public ICommand OnSortingCommand { get; set; }
        public ICommand OnFilteringCommand { get; set; }
        public ICommand OnLoadCommand { get; set; }
        public DelegateCommand AddCommentCommand { get; set; }

        public ICommand ConfigureColumnsCommand
        {
            get
            {
                // Each read of the property builds a new command instance.
                return new ErrorHandlingDelegateCommand(() =>
                {
                    var dialog = _configureHistoryDialogFactory();
                    var dv = new ConfigureHistoryDialogViewModel(HistoryColumns, dialog, _settingsService); 
                    dialog.DataContext = dv;

                    if (dialog.ShowDialog() != true)
                    {
                        return;
                    }

                    IsConfigurationApplied = false;

                    HistoryColumns = dv.HistoryColumns.ToList();

                    // The settings file is written in the background. Failures are only logged and
                    // do not block the dialog result.
                    Task.Run(() =>
                    {
                        _settingsService.SaveCurrentSettingsToFile(HistoryColumns);
                    }).LogExceptions();

                    // Refreshes so the request carries the newly selected dynamic fields.
                    RefreshHistoryCommand.Execute(1);
                });
            }
        }

        public ICommand ApplyColumnsConfigurationCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand(() =>
                {
                    IsConfigurationApplied = false;
                });
            }
        }

        private void OnAddComment()
        {
            var incidentRecord = _selectedHistory as History;
            var dvm = new AddIncidentCommentDialogViewModel(_eventAggregator, _client, _wpfNotifications, incidentRecord.Notes, incidentRecord.IncidentId);
            var dialog = new AddIncidentCommentDialog();
            // The continuation may run off the UI thread, so the refresh goes through the dialog's
            // dispatcher. It runs only when the dialog reports success.
            dvm.Open(dialog).ContinueWith(res =>
            {
                if (res.Result)
                {
                    // Invalidate incidents history
                    dialog.Dispatcher.Invoke(() =>
                    {
                        // Reloads the current page rather than returning to the first.
                        RefreshHistoryCommand.Execute(DataView.PageIndex);
                    });
                }
            });
        }

        private bool CanAddComment()
        {
            return _selectedHistory != null;
        }

        public IncidentHistoryViewModel(IEventAggregator eventAggregator, IIncidentClient client, 
            IWpfNotificationsService wpfNotifications, ITimeProvider timeProvider,
            Func<ConfigureHistoryDialog> configureHistoryDialogFactory, IRulesService rulesService,
            ICallHistoryGridSettingsService settingsService)
        {
            _eventAggregator = eventAggregator;
            _client = client;
            _wpfNotifications = wpfNotifications;
            _timeProvider = timeProvider;
            _configureHistoryDialogFactory = configureHistoryDialogFactory;
            _rulesService = rulesService;
            _settingsService = settingsService;

            _historyColumns = new List<HistoryColumnViewModel>();

            // The paged view calls this back when it needs the data reloaded.
            _callHistoryPagedCollectionView = new CallHistoryPagedCollectionView(() => 
            { 
                RefreshHistoryCommand.Execute(1);
            });

            OnSortedCommand = new ErrorHandlingDelegateCommand<object>(OnSortedCommandExecuted);
            OnFilteredCommand = new ErrorHandlingDelegateCommand<object>(OnFilteredCommandExecuted);
            OnSortingCommand = new ErrorHandlingDelegateCommand<object>(OnSortingCommandExecuted);
            OnFilteringCommand = new ErrorHandlingDelegateCommand<object>(OnFilteringCommandExecuted);
            OnLoadCommand = new ErrorHandlingDelegateCommand<object>(OnLoadCommandExecuted);
            AddCommentCommand = new ErrorHandlingDelegateCommand(OnAddComment, CanAddComment);

            var timeFrames = new string[]
            {
                TimeFrames.Custom,
                TimeFrames.Today,
                TimeFrames.Yesterday,
                TimeFrames.CurrentWeek,
                TimeFrames.LastWeek,
                TimeFrames.CurrentMonth,
                TimeFrames.LastMonth,
            };

            AvailableTimeFrames = timeFrames.Select(timeFrame => new TimeFrameInfo(this) { Type = timeFrame }).ToList();
        }

        private void OnSortedCommandExecuted(object obj)
        {
            RefreshHistoryCommand.Execute(1);
        }

        private void OnFilteredCommandExecuted(object obj)
        {
            RefreshHistoryCommand.Execute(1);
        }

        /// <summary>
        /// Sorting and filtering clear the current rows first. The matching Sorted and Filtered
        /// commands then request a fresh page from the server.
        /// </summary>
        private void OnSortingCommandExecuted(object obj)
        {
            DataView.ClearItems();
        }

        private void OnFilteringCommandExecuted(object obj)
        {
            DataView.ClearItems();
        }

        private void OnLoadCommandExecuted(object obj)
        {
            // HasNoRecords is null until the first response, meaning unknown rather than empty.
            var loadedArgs = obj as RoutedEventArgs;
            HasNoRecords = null;
            // Filters and sorts are read from this grid. If the source is not a RadGridView,
            // requests go out with no filters or sorts.
            Grid = loadedArgs?.OriginalSource as RadGridView;
            RefreshHistoryCommand?.Execute(1);
        }

        public void Load(Lot lot = null)
        {
            _rulesService.OnFieldsUpdated += OnRulesServiceFieldsUpdated;

            // Columns are built only when the list is empty. Unload clears it, so the next Load
            // rebuilds it from the rules service.
            if (!HistoryColumns.Any())
            {
                HistoryColumns = _settingsService.GetAllFields(_rulesService.Fields);
            }

            // Backing fields are set directly so the setters do not switch to Custom or start a
            // refresh. The range starts as today from midnight to now.
            _from = _timeProvider.Now.LocalDateTime.Date;
            _to = _timeProvider.Now.LocalDateTime;
            Lot = lot;

            _refreshHistoryEvent = _eventAggregator.GetEvent<RefreshHistoryEvent>();
            _subscriptionToken = _refreshHistoryEvent.Subscribe((args) =>
            {
                // The same event also carries call center history, so only incident responses are
                // handled here.
                if (!args.IsIncidentsHistory)
                {
                    return;
                }

                // The publisher may be on another thread. Invoke blocks it until the UI has
                // applied the page.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // A null history is treated as an empty page.
                        _allHistory = args.History?.ToList() ?? new List<object>();
                        // Total is the full record count used for paging; the list holds only the
                        // current page.
                        DataView?.SetItems(_allHistory, args.Total);
                        HasNoRecords = !_allHistory.Any();

                        if (_allHistory == null || !_allHistory.Any())
                        {
                            PaginationVisible = false;
                            return;
                        }

                        PaginationVisible = true;
                    }
                    finally
                    {
                        // The loading indicator is cleared even if applying the items throws.
                        IsLoading = false;
                    }
                });
            });
        }

        private void OnRulesServiceFieldsUpdated(object sender, ObservableCollection<Field> e)
        {
            HistoryColumns = _settingsService.GetAllFields(_rulesService.Fields);
        }

        public void Unload()
        {
            _rulesService.OnFieldsUpdated -= OnRulesServiceFieldsUpdated;

            // Unsubscribes before disposing the token, then drops both, so a later Load subscribes
            // afresh.
            _refreshHistoryEvent?.Unsubscribe(_subscriptionToken);
            _subscriptionToken?.Dispose();

            _subscriptionToken = null;
            _refreshHistoryEvent = null;

            PaginationVisible = false;
            IsLoading = false;
            IsError = false;
            ErrorMessage = "";

            DataView.ClearItems();

            OnSortedCommand = null;
            OnFilteredCommand = null;
            OnSortingCommand = null;
            OnFilteringCommand = null;
            OnLoadCommand = null;
            AddCommentCommand = null;

            AvailableTimeFrames?.Clear();
            // Emptying the columns makes the next Load rebuild them.
            _historyColumns?.Clear();
            _callHistoryPagedCollectionView?.ClearItems();
            Grid = null;
        }

        public ICommand RefreshHistoryUiCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand(() => {
                    RefreshHistoryCommand.Execute(1);
                });
            }
        }

        public ICommand RefreshHistoryCommand
        {
            get
            {
                // The page argument is not read. Paging comes from DataView.PageIndex and
                // PageSize.
                return new ErrorHandlingDelegateCommand<object>(page =>
                {
                    // Preset frames are recomputed on every refresh, so Today always ends at the
                    // current time.
                    if (SelectedTimeFrame != TimeFrames.Custom)
                    {
                        UpdateHistoryTimeRange(false);
                    }

                    // An inverted interval shows an error and publishes no request.
                    if (From > To)
                    {
                        IsError = true;
                        ErrorMessage = "Incorrect interval";
                        IsLoading = false;
                        return;
                    }

                    IsError = false;
                    ErrorMessage = "";

                    IsLoading = true;

                    var filters = new List<FilteringInfo>();
                    var sorts = new List<SortingInfo>();


                    if (Grid != null)
                    {

                        foreach (var column in Grid.Columns.Cast<GridViewDataColumn>())
                        {
                            // Only each column's first filter is sent, and all column filters are
                            // joined with "and".
                            if (column.ColumnFilterDescriptor.IsActive && column.ColumnFilterDescriptor.FieldFilter.Filter1.IsActive)
                            {
                                var filter1 = column.ColumnFilterDescriptor.FieldFilter.Filter1;

                                // Field is the column's binding path, so server field names must
                                // match the row property names.
                                filters.Add(new FilteringInfo
                                {
                                    Field = column.DataMemberBinding.Path.Path,
                                    Operator = filter1.Operator.ToApiFilterOperator(),
                                    Value = filter1.Value?.ToString(),
                                    Logic = "and"
                                });
                            }
                        }

                        foreach (var column in Grid.Columns.Cast<GridViewDataColumn>())
                        {
                            if (column.SortingState != SortingState.None)
                            {
                                sorts.Add(new SortingInfo
                                {
                                    Field = column.DataMemberBinding.Path.Path,
                                    Dir = column.SortingState == SortingState.Ascending ? "asc" : "desc"
                                });
                            }
                        }

                        // Without an explicit column sort, rows come newest first by CallTime.
                        // This default applies only when a grid is attached.
                        if (sorts.Count == 0)
                        {
                            sorts.Add(new SortingInfo
                            {
                                Field = "CallTime",
                                Dir = "desc"
                            });
                        }
                    }

                    // Publish request to retrieve history data
                    var requestArgs = new HistoryRequestEventArgs
                    {
                        From = From.ToUniversalTime(),
                        To = To.ToUniversalTime(),
                        Skip = DataView.PageIndex * DataView.PageSize,
                        Limit = DataView.PageSize,
                        LotId = Lot?.Id ?? 0,
                        ColumnFilters = filters,
                        ColumnSorts = sorts,
                        DynamicFields = HistoryColumns.Where(x => x.DynamicField != null && x.IsSelected && !x.IsStatic).Select(x => x.DynamicField).ToList(),
                        IsIncidentsHistory = true,
                    };

                    // IsLoading stays true until the RefreshHistoryEvent handler from Load
                    // receives the response.
                    _eventAggregator.GetEvent<HistoryRequestEvent>().Publish(requestArgs);
                });
            }
        }
    }
}
