/*
 * Drives a reservations grid filtered by a time range and by the grid's own column filters and
 * sorts. Load sets the range to today, picks the lot's default time frame and subscribes to the
 * refresh event. That event's handler refills Reservations on the UI thread and clears IsLoading,
 * and Unload drops the subscription. RefreshCommand recomputes preset ranges, checks From against
 * To, gathers active column filters and sorts from the grid, and publishes a request with UTC
 * bounds and the lot's location id. Picking a preset rewrites From and To, while editing either by
 * hand switches to Custom; a flag keeps these two paths from setting each other off.
 */
using Prism.Events;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{

    public class OcraUserControlViewModel : ViewModelBase
    {
        #region Static

        /// <summary>
        /// One entry of the time-frame list. Its visibility depends on the parent's selection, so
        /// the parent calls NotifyVisibility whenever SelectedTimeFrame changes.
        /// </summary>
        public class TimeFrameInfo : ViewModelBase
        {
            private string _type;
            private readonly OcraUserControlViewModel _dataContext;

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
            /// Every preset is always visible; the Custom entry shows only while Custom is the
            /// selected time frame.
            /// </summary>
            public bool IsVisible => Type != TimeFrames.Custom || _dataContext.SelectedTimeFrame == TimeFrames.Custom;

            public void NotifyVisibility()
            {
                OnPropertyChanged(nameof(IsVisible));
            }

            public TimeFrameInfo(OcraUserControlViewModel dataContext)
            {
                _dataContext = dataContext;
            }
        }

        /// <summary>
        /// These display strings are also the switch keys in UpdateTimeRange and the values
        /// accepted from Lot.OcraDefaultTimeFrame. A selection outside this set makes
        /// UpdateTimeRange throw.
        /// </summary>
        private static class TimeFrames
        {
            public const string Custom = nameof(Custom);
            public const string Today = nameof(Today);
            public const string Last24Hours = "Last 24 hours";
            public const string Last5Days = "Last 5 days";
            public const string Last7Days = "Last 7 days";
            public const string Last2Weeks = "Last 2 weeks";

            /// <summary>
            /// The order here is the order of AvailableTimeFrames.
            /// </summary>
            public static readonly string[] Array = { Custom, Today, Last24Hours, Last5Days, Last7Days, Last2Weeks };
        }

        #endregion Static

        #region Private Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly ITimeProvider _timeProvider;
        private readonly IEnumerable<int> _availablePageSizes = new[] { 1, 5, 10, 15, 20, 25, 50, 100, 250, 500 };
        private int _itemsPerPage = 20;
        /// <summary>
        /// False while UpdateTimeRange writes From and To, so preset changes do not count as hand
        /// edits.
        /// </summary>
        private bool _isTrackingRangeChangeEnabled = true;
        private string _selectedTimeFrame = TimeFrames.Today;
        private RefreshOcraEvent _refreshOcraEvent;
        private Prism.Events.SubscriptionToken _subscriptionToken;
        private List<TimeFrameInfo> _availableTimeFrames = new();
        private bool _isLoading;
        private DateTime _from;
        private DateTime _to;
        private Lot _lot;
        private bool _paginationVisibility;
        private bool? _hasNoRecords;

        #endregion Private Fields

        #region Public Properties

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

                // A change made by a preset neither switches to Custom nor refreshes here.
                if (!_isTrackingRangeChangeEnabled)
                {
                    return;
                }

                // A hand edit turns the selection into Custom; the SelectedTimeFrame setter then
                // runs UpdateTimeRange, which leaves the range as it is for Custom.
                SelectedTimeFrame = TimeFrames.Custom;
                RefreshCommand?.Execute(1);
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

                RefreshCommand?.Execute(1);
            }
        }

        public ObservableCollection<OcraReservation> Reservations { get; set; } = new();

        public Lot Lot
        {
            get => _lot;
            set
            {
                _lot = value;
                // Writes the backing field directly, so setting a lot neither recomputes the range
                // nor refreshes. An empty or unknown default such as "Yesterday" falls back to
                // Today, while "Last 5 days" is kept.
                _selectedTimeFrame = string.IsNullOrEmpty(value?.OcraDefaultTimeFrame) ||
                                     !TimeFrames.Array.Contains(value.OcraDefaultTimeFrame) ? TimeFrames.Today : value.OcraDefaultTimeFrame;

                OnPropertyChanged(nameof(Lot));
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

        public IEnumerable<int> AvailablePageSizes => _availablePageSizes;

        public int ItemsPerPage
        {
            get => _itemsPerPage;
            set
            {
                _itemsPerPage = value;
                OnPropertyChanged(nameof(ItemsPerPage));
            }
        }

        public string SelectedTimeFrame
        {
            get => _selectedTimeFrame;
            set
            {
                _selectedTimeFrame = value;
                OnPropertyChanged(nameof(SelectedTimeFrame));

                // Recomputes the range and refreshes before the list entries update their
                // visibility.
                UpdateTimeRange();

                AvailableTimeFrames.ForEach(timeFrame => timeFrame.NotifyVisibility());
            }
        }

        public bool? HasNoRecords
        {
            get => _hasNoRecords;
            set
            {
                _hasNoRecords = value;
                OnPropertyChanged(nameof(HasNoRecords));
            }
        }

        /// <summary>
        /// Sets To to the local current time and From to the start of the preset. Example: at 15:30
        /// with Today, From is midnight of the same day; with Last 24 hours, From is 15:30 the day
        /// before. Custom leaves the range alone, and any other value throws.
        /// </summary>
        private void UpdateTimeRange(bool withRefresh = true)
        {
            _isTrackingRangeChangeEnabled = false;

            try
            {
                var now = _timeProvider.Now.LocalDateTime;

                switch (SelectedTimeFrame)
                {
                    case TimeFrames.Today:
                        To = now;
                        From = now.Date;
                        break;

                    case TimeFrames.Last24Hours:
                        To = now;
                        From = now.AddHours(-24);
                        break;

                    case TimeFrames.Last5Days:
                        To = now;
                        From = now.AddDays(-5);
                        break;

                    case TimeFrames.Last7Days:
                        To = now;
                        From = now.AddDays(-7);
                        break;

                    case TimeFrames.Last2Weeks:
                        To = now;
                        From = now.AddDays(-14);
                        break;

                    case TimeFrames.Custom:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(SelectedTimeFrame));
                }
            }
            finally
            {
                _isTrackingRangeChangeEnabled = true;
            }

            // RefreshCommand passes false so that recomputing the range inside a refresh does not
            // start another refresh.
            if (withRefresh)
            {
                RefreshCommand?.Execute(1);
            }
        }

        public List<TimeFrameInfo> AvailableTimeFrames
        {
            get => _availableTimeFrames;
            set
            {
                _availableTimeFrames = value;
                OnPropertyChanged(nameof(AvailableTimeFrames));
            }
        }

        #endregion Public Properties

        #region Public Properties

        /// <summary>
        /// Taken from the Loaded event's source. Until then it is null and refreshes send no column
        /// filters or sorts.
        /// </summary>
        public RadGridView Grid { get; set; }

        public ICommand OnLoadCommand { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public OcraUserControlViewModel(IEventAggregator eventAggregator, ITimeProvider timeProvider)
        {
            _eventAggregator = eventAggregator;
            _timeProvider = timeProvider;

            OnLoadCommand = new ErrorHandlingDelegateCommand<object>(OnLoadCommandExecuted);

            // Each entry gets this view model so it can read SelectedTimeFrame.
            AvailableTimeFrames = TimeFrames.Array.Select(timeFrame => new TimeFrameInfo(this) { Type = timeFrame }).ToList();
        }

        private void OnLoadCommandExecuted(object obj)
        {
            var eventArgs = obj as RoutedEventArgs;
            // Null means no result has arrived yet, as opposed to true for an empty result.
            HasNoRecords = null;

            // Null if the event source is not a RadGridView.
            Grid = eventArgs?.OriginalSource as RadGridView;

            RefreshCommand?.Execute(1);
        }

        #endregion Public Constructors

        #region Public methods

        /// <summary>
        /// Sets the range through the backing fields so that no Custom switch or refresh happens.
        /// Pair each Load with Unload, which drops this subscription.
        /// </summary>
        public void Load(Lot lot = null)
        {
            _from = _timeProvider.Now.LocalDateTime.Date;
            _to = _timeProvider.Now.LocalDateTime;
            Lot = lot;

            _refreshOcraEvent = _eventAggregator.GetEvent<RefreshOcraEvent>();
            _subscriptionToken = _refreshOcraEvent.Subscribe(
                args => System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        Reservations.Clear();

                        // A null reservation list is treated as an empty result.
                        if (args.Reservations != null)
                        {
                            Reservations.AddRange(args.Reservations);
                        }

                        HasNoRecords = !Reservations.Any();

                        // Pagination is hidden when the result is empty and shown otherwise.
                        if (Reservations != null && !Reservations.Any())
                        {
                            PaginationVisible = false;
                        }
                        else
                        {
                            PaginationVisible = true;
                        }
                    }
                    finally
                    {
                        // Clears the loading indicator even if refilling the list throws.
                        IsLoading = false;
                    }
                }));
        }

        public void Unload()
        {
            // Null-conditional so Unload works when Load never ran.
            _refreshOcraEvent?.Unsubscribe(_subscriptionToken);

            PaginationVisible = false;
            IsLoading = false;
            IsError = false;
            ErrorMessage = string.Empty;
        }

        #endregion Public methods

        #region Commands

        /// <summary>
        /// A new command is built on every read. Example: with Today selected, each refresh
        /// recomputes the range, so To moves to the current time.
        /// </summary>
        public ICommand RefreshCommand => new ErrorHandlingDelegateCommand<object>(
            page =>
            {
                if (SelectedTimeFrame != TimeFrames.Custom)
                {
                    UpdateTimeRange(false);
                }

                // Example: From 10:00 and To 09:00 on the same day sets "Incorrect interval" and
                // publishes no request.
                if (From > To)
                {
                    IsError = true;
                    ErrorMessage = "Incorrect interval";
                    IsLoading = false;

                    return;
                }

                IsError = false;
                ErrorMessage = string.Empty;
                IsLoading = true;

                var filteringInfo = new List<FilteringInfo>();
                var sortingInfo = new List<SortingInfo>();

                if (Grid != null)
                {
                    // Takes only columns whose column filter and first field filter are both
                    // active. Cast requires every grid column to be a GridViewDataColumn and
                    // throws otherwise.
                    var filteringNames =
                        from
                            column in Grid.Columns.Cast<GridViewDataColumn>()
                        where column.ColumnFilterDescriptor.IsActive &&
                              column.ColumnFilterDescriptor.FieldFilter.Filter1.IsActive
                        select new
                        {
                            column.DataMemberBinding.Path.Path,
                            OperatorValueFilterDescriptor
                                =
                                column.ColumnFilterDescriptor.FieldFilter.Filter1
                        };

                    foreach (var name in filteringNames)
                    {
                        // Each filter's operator is mapped through ToApiFilterOperator, its value
                        // is sent as text, and all filters are combined with "and".
                        filteringInfo.Add(
                            new FilteringInfo
                            {
                                Field = name.Path,
                                Operator = name.OperatorValueFilterDescriptor.Operator.ToApiFilterOperator(),
                                Value = name.OperatorValueFilterDescriptor.Value?.ToString(),
                                Logic = "and"
                            });
                    }

                    var sortingNames =
                        from
                            column in Grid.Columns.Cast<GridViewDataColumn>()
                        where column.SortingState != SortingState.None
                        select new
                        {
                            column.DataMemberBinding.Path.Path,
                            column.SortingState
                        };

                    foreach (var name in sortingNames)
                    {
                        // Ascending maps to "asc" and any other active state to "desc".
                        sortingInfo.Add(new SortingInfo
                        {
                            Field = name.Path,
                            Dir = name.SortingState == SortingState.Ascending ? "asc" : "desc"
                        });
                    }

                    // Without a sorted column the request sorts by TransactionId, newest first;
                    // this default applies only when a grid is attached.
                    if (sortingInfo.Count == 0)
                    {
                        sortingInfo.Add(new SortingInfo
                        {
                            Field = "TransactionId",
                            Dir = "desc"
                        });
                    }
                }

                // Local From and To are sent as UTC, and LocationId is null without a lot. The
                // answer comes back through RefreshOcraEvent, handled by the subscription made in
                // Load.
                _eventAggregator.GetEvent<OcraRequestEvent>().Publish(new OcraRequestEventArgs
                {
                    From = From.ToUniversalTime(),
                    To = To.ToUniversalTime(),
                    LocationId = Lot?.OcraLocationId,
                    ColumnFilters = filteringInfo,
                    ColumnSorts = sortingInfo
                });
            });

        #endregion
    }
}
