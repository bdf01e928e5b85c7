/*
 * Drives a license-plate event view for a lot and an optional lane. It keeps a From/To time
 * filter, a selected preset time frame and a plate search, and turns each reload into a
 * RefreshInexDataEventArgs published as either a dashboard or a regular refresh event. The events
 * grid view model is built here with this instance passed to it. Last-event updates arriving
 * through the event aggregator are forwarded to LastEventViewModel. Choosing a preset rewrites
 * From and To under the _isFilterChanging guard and then loads once, while editing From or To
 * directly switches the preset to Custom and loads. Dispose releases the grid view model and the
 * last-event subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Common;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Prism.Events;


namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Inex
{
    public class InexUserControlViewModel : ViewModelBase, ISearchable
    {
        private readonly ITimeProvider _timeProvider;
        private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly bool _isDashboard;
        private readonly Lot _lot;
        private Lane? _lane;
        private FilterTimeFrame _selectedTimeFrame = FilterTimeFrame.Today;
        private SubscriptionToken? _refreshInexLastEvent;

        private bool _isLoading;
        private InexEventsGridUserControlViewModel? _eventsGridViewModel;

        public LastInexEventViewModel LastEventViewModel { get; set; }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public InexEventsGridUserControlViewModel? EventsGridViewModel
        {
            get => _eventsGridViewModel;
            set
            {
                _eventsGridViewModel = value;
                OnPropertyChanged(nameof(EventsGridViewModel));
            }
        }

        /// <summary>
        /// While this is true, the From and To setters only store and notify, without switching to
        /// Custom or loading.
        /// </summary>
        private bool _isFilterChanging = false;
        private DateTime _from;
        private DateTime _to;
        private string _searchLicensePlateNumber;

        public DateTime From
        {
            get => _from;
            set
            {
                _from = value;
                OnPropertyChanged(nameof(From));

                if (!_isFilterChanging)
                {
                    // A direct edit writes the backing field rather than SelectedTimeFrame, so the
                    // preset shows Custom without any range being reapplied.
                    _selectedTimeFrame = FilterTimeFrame.Custom;
                    OnPropertyChanged(nameof(SelectedTimeFrame));
                    Load();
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
                    Load();
                }
            }
        }

        public List<FilterTimeFrame> AvailableTimeFrames { get; private set; }

        public FilterTimeFrame SelectedTimeFrame
        {
            get => _selectedTimeFrame;
            set
            {
                _selectedTimeFrame = value;
                OnPropertyChanged(nameof(SelectedTimeFrame));

                if (!_isFilterChanging)
                {
                    // The range is applied before loading so that the request uses the preset's
                    // dates.
                    UpdateTimeRange();
                    Load();
                }
            }
        }

        public string SearchLicensePlateNumber
        {
            get => _searchLicensePlateNumber;
            set
            {
                _searchLicensePlateNumber = value;
                OnPropertyChanged(nameof(SearchLicensePlateNumber));
            }
        }

        public InexUserControlViewModel(
            ITimeProvider timeProvider,
            IInexClient inexClient,
            IWpfNotificationsService wpfNotifications,
            Lot lot,
            Lane? lane,
            IAutofillingDataPublisher autofillingDataPublisher,
            ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
            IEventAggregator eventAggregator,
            bool isDashboard
        )
        {
            _timeProvider = timeProvider;
            _lot = lot;
            _lane = lane;
            _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
            _eventAggregator = eventAggregator;
            _isDashboard = isDashboard;

            _eventsGridViewModel = new InexEventsGridUserControlViewModel(
                autofillingDataPublisher,
                callCenterTimeOffsetProvider,
                inexClient,
                wpfNotifications,
                lot,
                lane,
                eventAggregator,
                isDashboard,
                this
            );

            LastEventViewModel = new LastInexEventViewModel();

            AvailableTimeFrames = new List<FilterTimeFrame>
            {
                FilterTimeFrame.Custom,
                FilterTimeFrame.Today,
                FilterTimeFrame.Last24Hours,
                FilterTimeFrame.Last5Days,
                FilterTimeFrame.Last7Days,
                FilterTimeFrame.Last2Weeks
            };
            // The lot's default frame is matched by Type. An empty setting or an unmatched type
            // falls back to Today.
            var lotTimeFrame = !string.IsNullOrEmpty(lot.InexLPRDefaultTimeFrame) ?
                AvailableTimeFrames.FirstOrDefault(x => x.Type == lot.InexLPRDefaultTimeFrame) :
                null;

            // Going through the property setter computes the range and publishes an initial load
            // during construction. This happens after the grid view model exists but before the
            // last-event subscription.
            SelectedTimeFrame = lotTimeFrame ?? FilterTimeFrame.Today;

            // Subscribe to InEx last event
            _refreshInexLastEvent = _eventAggregator.GetEvent<UpdateInexLastEventDataEvent>().Subscribe(OnInexLastEvent);
        }

        /// <summary>
        /// Each read of these command properties creates a new command instance.
        /// </summary>
        public ICommand RefreshCommand => new ErrorHandlingDelegateCommand<object>((page) =>
        {
            Load();
        });

        public ICommand SearchByLicencePlateNumberCommand => new ErrorHandlingDelegateCommand<System.Windows.Input.KeyEventArgs>((args) =>
        {
            if (args.Key == System.Windows.Input.Key.Enter)
            {
                Load();
            }
        });

        public ICommand ShowMoreCommand => new ErrorHandlingDelegateCommand(() =>
        {
            // At least one loaded event is needed, because the earliest loaded timestamp becomes
            // the new upper bound.
            if (IsLoading || EventsGridViewModel.Events.Count <= 0)
            {
                return;
            }

            IsLoading = true;
            try
            {
                if (string.IsNullOrEmpty(_lot.InexLPRLocationId))
                {
                    // Returning here still runs the finally block, so IsLoading is reset.
                    return;
                }

                // The earliest shown timestamp is shifted back by the lot's time-zone offset at
                // that moment. For example, an earliest event at 14:00 with an offset of 2 gives
                // an upper bound of 12:00.
                var to = EventsGridViewModel.Events.Select(e => e.TransactionTimestamp).Min();
                var hoursOffset = _callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(_lot.TimeZone, to);
                to = to.AddHours(-hoursOffset);

                // Requests 20 older events and asks for them to be appended rather than replacing
                // the list.
                var args = new RefreshInexDataEventArgs(
                    _lane?.InexLaneId, From, to, 20, SearchLicensePlateNumber, IsAppendData: true
                );
                if (_isDashboard)
                {
                    _eventAggregator.GetEvent<RefreshDashboardInexDataEvent>().Publish(args);
                }
                else
                {
                    _eventAggregator.GetEvent<RefreshInexDataEvent>().Publish(args);
                }
            }
            finally
            {
                IsLoading = false;
            }
        });


        private void Load()
        {
            // Skips the request while another load or show-more is flagged as running.
            if (IsLoading) return;

            // An inverted range, e.g. From 10:00 and To 09:00, only shows the error and publishes
            // nothing.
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
                // A fresh load asks for 10 events and replaces the current list.
                var args = new RefreshInexDataEventArgs(
                    _lane?.InexLaneId, From, To, 10, SearchLicensePlateNumber, IsAppendData: false
                );
                if (_isDashboard)
                {
                    _eventAggregator.GetEvent<RefreshDashboardInexDataEvent>().Publish(args);
                }
                else
                {
                    _eventAggregator.GetEvent<RefreshInexDataEvent>().Publish(args);
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void OnInexLastEvent(UpdateInexLastEventDataEventArgs message)
        {
            LastEventViewModel.UpdateEvent(message.LastEvent, message.LaneName);
        }

        private void UpdateTimeRange()
        {
            // The range is computed from the current local time. A frame that yields no range
            // leaves From and To unchanged, and the caller still loads.
            var timeRange = SelectedTimeFrame.GetTimeRange(_timeProvider.Now.LocalDateTime);
            if (timeRange == null) return;
            // The guard keeps the two setters from switching to Custom and loading twice. The
            // SelectedTimeFrame setter loads once afterwards.
            _isFilterChanging = true;
            From = timeRange.Value.Item1;
            To = timeRange.Value.Item2;
            _isFilterChanging = false;
        }

        internal void UpdateLane(Lane lane)
        {
            _lane = lane;
            // The plate search is cleared before the grid is pointed at the new lane, so the
            // refresh that follows loads that lane's events without the old filter.
            SearchLicensePlateNumber = string.Empty;
            _eventsGridViewModel.UpdateLane(lane);
            RefreshCommand.Execute(null);
        }

        #region Dispose

        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes repeated calls no-ops. The stored subscription token is what allows
        /// the last-event handler to be unsubscribed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    EventsGridViewModel?.Dispose();

                    if (_refreshInexLastEvent != null)
                    {
                        _eventAggregator.GetEvent<UpdateInexLastEventDataEvent>().Unsubscribe(_refreshInexLastEvent);
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Bridges ISearchable to the plate search. The equality check avoids a change notification
        /// when the text is unchanged, and setting it does not trigger a load on its own.
        /// </summary>
        public string SearchText
        {
            get => SearchLicensePlateNumber;
            set
            {
                if (SearchLicensePlateNumber != value)
                {
                    SearchLicensePlateNumber = value;
                }
            }
        }
    }

    /// <summary>
    /// Presents the most recent plate read. Every property is derived from the stored event and the
    /// optional lane name, so the single all-properties notification in UpdateEvent refreshes the
    /// whole view.
    /// </summary>
    public class LastInexEventViewModel : ViewModelBase
    {
        private InexEvent? _event;
        private string? _laneName;

        public string Title => _event == null ? "Last LPR Event - N/A" : "Last LPR Event - " + LaneName;
        public string? LicensePlate => _event?.PlateRead;
        public DateTime? TransactionTimestamp => _event?.TransactionTimestamp;
        /// <summary>
        /// An explicitly supplied lane name takes precedence over the one carried by the event.
        /// </summary>
        public string? LaneName => _laneName ?? _event?.LaneName;
        public long? EventId => _event?.TransactionId;
        public string? State => _event?.PlateState;
        /// <summary>
        /// Without an event, a new empty list is returned on each read.
        /// </summary>
        public List<InexEventImage> Images => _event?.Images ?? new List<InexEventImage>();
        public bool HasEvent => _event != null;

        public string? FormattedTimestamp => TransactionTimestamp?.ToString("yyyy-MM-dd HH:mm:ss");
        
        // Status Logic
        public int Confidence => _event?.PlateReadConfidence ?? 0;
        public string ConfidenceDisplay => $"{Confidence}%";
        /// <summary>
        /// A confidence of 75 or more counts as high: 75 shows Good, while 74 or no event
        /// (confidence 0) shows Check Needed.
        /// </summary>
        public bool IsHighConfidence => Confidence >= 75;
        
        public string StatusText => IsHighConfidence ? "Good" : "Check Needed";
        public string StatusColor => IsHighConfidence ? "#4CAF50" : "#D32F2F"; // Green / Red
        public string StatusIconGeometry => IsHighConfidence ? 
            "M9,16.17L4.83,12l-1.42,1.41L9,19 21,7l-1.41-1.41z" : // Checkmark
            "M11,15H13V17H11V15M11,7H13V13H11V7"; // Exclamation Mark

        /// <summary>
        /// Starts with no event, so HasEvent is false and Title ends in N/A.
        /// </summary>
        public LastInexEventViewModel()
        {
            _event = null;
            _laneName = null;
        }

        public LastInexEventViewModel(InexEvent inexEvent, string? laneName = null)
        {
            _event = inexEvent ?? throw new ArgumentNullException(nameof(inexEvent));
            _laneName = laneName;
        }

        public void UpdateEvent(InexEvent? lastEvent, string? laneName = null)
        {
            // A null event throws before any field changes, so the previous event and lane name
            // are kept.
            _event = lastEvent ?? throw new ArgumentNullException(nameof(lastEvent));
            _laneName = laneName;
            OnPropertyChanged(string.Empty); // Notify all properties changed
        }
    }
}
