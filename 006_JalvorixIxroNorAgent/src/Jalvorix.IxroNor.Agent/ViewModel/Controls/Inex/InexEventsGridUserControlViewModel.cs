/*
 * Supplies an Inex events grid for one lot. It runs in either dashboard or lane mode, and the mode
 * chosen at construction decides which of two refresh events it subscribes to. Each refresh is
 * sent to the UI dispatcher and loads data through the Inex client. The first load fetches the
 * lane's latest event, publishes it, and then searches by that event's plate, putting the plate
 * into the search box and publishing it to the dashboard. Later loads either search by the
 * requested plate or fetch the latest event again. UTC timestamps are shifted into the lot's time
 * zone.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;
using Jalvorix.Utils.Core.Extensions;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Inex
{
    public class InexEventsGridUserControlViewModel : ViewModelBase, IDisposable
    {
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
        private readonly IInexClient _inexClient;
        private readonly IWpfNotificationsService _wpfNotifications;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISearchable _searchableViewModel;
        /// <summary>
        /// Holds the smallest TransactionId shown. When more records are requested, only events
        /// older than this id are appended.
        /// </summary>
        private long _minEventId;
        private readonly Lot _lot;
        private Lane _lane;
        private bool disposedValue;
        private SubscriptionToken _refreshInexEvent;
        private SubscriptionToken _refreshDashboardInexEvent;
        private readonly bool _isDashboard;
        /// <summary>
        /// Set right after the first request, even if that request fails, so plate seeding runs at
        /// most once per instance.
        /// </summary>
        private bool _initialLoadDone;
        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
        private ObservableCollection<InexEvent> _events = new ObservableCollection<InexEvent>();
        public ObservableCollection<InexEvent> Events
        {
            get => _events;
            set
            {
                _events = value;
                OnPropertyChanged(nameof(Events));
                OnPropertyChanged(nameof(IsEventsEmpty));
            }
        }

        /// <summary>
        /// Re-announced only by the Events setter. Appending in place raises Events but not this
        /// property.
        /// </summary>
        public bool IsEventsEmpty => !_events.Any();

        public InexEventsGridUserControlViewModel(IAutofillingDataPublisher autofillingDataPublisher, ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider, IInexClient inexClient, IWpfNotificationsService wpfNotifications,
            Lot lot, Lane lane, IEventAggregator eventAggregator, bool isDashboard, ISearchable searchableViewModel)
        {
            _autofillingDataPublisher = autofillingDataPublisher;
            _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
            _inexClient = inexClient;
            _wpfNotifications = wpfNotifications;
            _lot = lot;
            _lane = lane;
            _eventAggregator = eventAggregator;
            _isDashboard = isDashboard;
            _searchableViewModel = searchableViewModel;
            // The dashboard and lane grids listen to separate events, so only one of the two
            // tokens is ever set.
            if (isDashboard)
                _refreshDashboardInexEvent = _eventAggregator.GetEvent<RefreshDashboardInexDataEvent>().Subscribe(RefreshInexEventsHandler);
            else
                _refreshInexEvent = _eventAggregator.GetEvent<RefreshInexDataEvent>().Subscribe(RefreshInexEventsHandler);
        }

        #region Commands
        public ICommand AutofillCommand => new ErrorHandlingDelegateCommand<InexEvent>((inexEvent) =>
        {
            _autofillingDataPublisher.PublishInexAutofilling(inexEvent);
        });

        #endregion

        #region Private methods

        /// <summary>
        /// Returns at once and does not await the queued load. LoadEvents drops a refresh that
        /// arrives while another load is running.
        /// </summary>
        private void RefreshInexEventsHandler(RefreshInexDataEventArgs args)
        {
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                await LoadEvents(args);
            });
        }

        /// <summary>
        /// Only timestamps whose Kind is Utc are shifted. AddHours keeps the Utc kind, so calling
        /// this twice on the same event would apply the offset twice.
        /// </summary>
        private void AdjustTimestamp(InexEvent e)
        {
            if (e != null)
            {
                if (e.TransactionTimestamp.Kind == DateTimeKind.Utc)
                {
                    var offset = _callCenterTimeOffsetProvider.GetTZRelatedTimeOffset(_lot.TimeZone, e.TransactionTimestamp);
                    e.TransactionTimestamp = e.TransactionTimestamp.AddHours(offset);
                }
            }
        }
        /// <summary>
        /// Does nothing while a load is in progress or when the lot has no Inex LPR location id.
        /// IsLoading is cleared in finally even if a client call throws.
        /// </summary>
        private async Task LoadEvents(RefreshInexDataEventArgs args)
        {
            if (IsLoading || string.IsNullOrEmpty(_lot.InexLPRLocationId))
                return;

            IsLoading = true;
            try
            {
                var searchByLicensePlate = !string.IsNullOrEmpty(args.LicensePlate);
                InexEvent? lastEvent = null;

                GetInexEventsResponse response;
                if (!_initialLoadDone)
                {
                    response = await _inexClient.GetInexLastEventsAsync(_lot.Id, args.LaneId);
                    _initialLoadDone = true;
                    if (response.Success)
                    {
                        var inexEvent = response?.Data?.FirstOrDefault();
                        if (inexEvent != null)
                        {
                            ProcessAndPublishLastEvent(lastEvent = inexEvent);

                            var plateForInitialSearch = inexEvent.PlateRead;

                            if (!string.IsNullOrEmpty(plateForInitialSearch))
                            {
                                // Replaces the latest-event response with a lot-wide plate search
                                // (the lane is null), using the time range and count from the
                                // args.
                                response = await _inexClient.GetInexEventsAsync(_lot.Id, null, args.From, args.To, plateForInitialSearch, args.Count);
                                
                                // The same plate is shown in the search box and published, so the
                                // dashboard starts from that search.
                                _searchableViewModel.SearchText = plateForInitialSearch;
                                
                                _eventAggregator.GetEvent<SearchPlateInitDashboardEvent>().Publish(plateForInitialSearch);
                            }
                        }
                    }
                }
                else if (searchByLicensePlate)
                {
                    response = await _inexClient.GetInexEventsAsync(_lot.Id, null, args.From, args.To, args.LicensePlate, args.Count);
                }
                else
                {
                    response = await _inexClient.GetInexLastEventsAsync(_lot.Id, args.LaneId);
                    if (response.Success)
                    {
                        var inexEvent = response?.Data?.FirstOrDefault();
                        if (inexEvent != null)
                        {
                            ProcessAndPublishLastEvent(lastEvent = inexEvent);
                        }
                    }
                }

                // A failed response is reported but processing continues. Null Data is handled by
                // the null-conditionals and the empty-array fallback below.
                if (!response.Success)
                {
                    _wpfNotifications.Error("Error loading Inex events.");
                }

                // lastEvent was already shifted by ProcessAndPublishLastEvent, so it is excluded
                // here to avoid a second offset.
                response.Data?.Where(e => e != lastEvent).ForEach(AdjustTimestamp);

                // Appending happens only for a plate search with IsAppendData. For example, if the
                // grid holds ids 120 down to 100 and the response holds 110 down to 80, the
                // minimum is 100 and only ids 99 down to 80 are appended, so overlapping rows are
                // not duplicated.
                if (searchByLicensePlate && args.IsAppendData) // user requested more records
                {
                    if (response.Data?.Any() ?? false)
                    {
                        _minEventId = Events.Select(e => e.TransactionId).Min();
                        Events.AddRange(response.Data.Where(e => e.TransactionId < _minEventId));
                        OnPropertyChanged(nameof(Events));
                    }
                }
                else
                {
                    // Any other result replaces the collection through the setter, which also
                    // raises IsEventsEmpty. The minimum id is reset from the new data.
                    var events = new ObservableCollection<InexEvent>(response.Data ?? new InexEvent[0]);
                    if (events.Any())
                    {
                        _minEventId = events.Min(e => e.TransactionId);
                    }
                    Events = events;
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Shifts the event's timestamp, then publishes it together with the type of the current
        /// lane. UpdateLane can change that lane between calls.
        /// </summary>
        private void ProcessAndPublishLastEvent(InexEvent inexEvent)
        {
            AdjustTimestamp(inexEvent);
            var eventArgs = new UpdateInexLastEventDataEventArgs(inexEvent, _lane.Type);
            _eventAggregator.GetEvent<UpdateInexLastEventDataEvent>().Publish(eventArgs);
        }

        #endregion

        /// <summary>
        /// Affects only the lane type attached to later published last events. The lane id used for
        /// loading comes from each refresh's args.
        /// </summary>
        public void UpdateLane(Lane lane)
        {
            _lane = lane;
        }

        /// <summary>
        /// Whichever token is non-null for this mode is unsubscribed and disposed. disposedValue
        /// makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_refreshDashboardInexEvent != null)
                    {
                        _eventAggregator.GetEvent<RefreshDashboardInexDataEvent>().Unsubscribe(_refreshDashboardInexEvent);
                        _refreshDashboardInexEvent.Dispose();
                    }
                    if (_refreshInexEvent != null)
                    {
                        _eventAggregator.GetEvent<RefreshInexDataEvent>().Unsubscribe(_refreshInexEvent);
                        _refreshInexEvent.Dispose();
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
