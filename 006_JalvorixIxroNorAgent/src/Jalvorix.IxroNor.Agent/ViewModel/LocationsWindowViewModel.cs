/*
 * Backs a location directory window that keeps the active lots, a search-filtered subset, all
 * lanes and the lanes of the selected lot. The agent can pick a lane for the current call or send
 * a recall command to that lane's device. Load stores the call, subscribes to call-ended events
 * and fills the lot lists. Later provider update events replace lots or lanes and rerun the
 * current search. Selecting a lot rebuilds its lanes and the recall button visibility, and Dispose
 * detaches the provider handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.View;

namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class LocationsWindowViewModel : ViewModelBase, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<LocationsWindowViewModel> _logger;
        private readonly ILocationDataProvider _locationDataProvider;
        private readonly IAnalyticsTrackerService _analyticsTracker;
        private readonly IRevenueControlClient _revenueControlClient;
        private readonly ICallCenterService _callCenterService;
        private Call _call;
        private SubscriptionToken _callEnded;
        /// <summary>
        /// Reads FilteredLots, so a change notification for it must be raised whenever FilteredLots
        /// is replaced or refilled.
        /// </summary>
        public bool IsLotsExists => FilteredLots.Count > 0;

        private Lot _selectedLot;
        private bool _isExecuting;
        private bool _isReCallButtonVisible;


        public Lot SelectedLot
        {
            get => _selectedLot;
            set
            {
                // The lanes and recall visibility are rebuilt after the new lot is stored, and
                // analytics is tracked only for a non-null selection, so clearing the selection is
                // not counted.
                _selectedLot = value;
                OnPropertyChanged("SelectedLot");
                RefreshSelectedLotLanes();
                if (value != null)
                {
                    _analyticsTracker.TrackEvent(AnalyticsEventType.LocationDirectoryLocationSelected);
                }
            }
        }

        /// <summary>
        /// Lanes are matched to the lot by LotId; with no selection the list stays empty. This also
        /// runs when lanes are replaced, so the shown lanes follow provider updates.
        /// </summary>
        private void RefreshSelectedLotLanes()
        {
            SelectedLotLanes.Clear();
            if (_selectedLot != null)
                SelectedLotLanes.AddRange(Lanes.Where(l => l.LotId == _selectedLot.Id));
            OnPropertyChanged(nameof(SelectedLotLanes));
            UpdateReCallButtonVisibility();
        }

        private void UpdateReCallButtonVisibility()
        {
            // The button shows only when a lot is selected and that lot's revenue device qualifies
            // for recall.
            IsReCallButtonVisible = _selectedLot != null && IsAmanoOneRevenueDeviceConfigured();
        }

        public string Search
        {
            get => _search;
            set
            {
                _search = value;
                OnPropertyChanged(nameof(Search));
            }
        }

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                OnPropertyChanged(nameof(IsExecuting));
            }
        }

        public bool IsReCallButtonVisible
        {
            get => _isReCallButtonVisible;
            set
            {
                _isReCallButtonVisible = value;
                OnPropertyChanged(nameof(IsReCallButtonVisible));
            }
        }

        public ObservableCollection<Lot> Lots { get; set; } = new ObservableCollection<Lot>();
        public ObservableCollection<Lot> FilteredLots { get; set; } = new ObservableCollection<Lot>();
        public ObservableCollection<Lane> Lanes { get; set; } = new ObservableCollection<Lane>();
        public ObservableCollection<Lane> SelectedLotLanes { get; } = new ObservableCollection<Lane>();

        private string _search = "";

        /// <summary>
        /// The provider handlers attached here are removed only in Dispose.
        /// </summary>
        public LocationsWindowViewModel(IEventAggregator eventAggregator,
            IRevenueControlClient revenueControlClient,
            ICallCenterService callCenterService,
            ILogger<LocationsWindowViewModel> logger,
            ILocationDataProvider locationDataProvider,
            IAnalyticsTrackerService analyticsTracker)
        {
            _eventAggregator = eventAggregator;
            _logger = logger;
            _locationDataProvider = locationDataProvider;
            _revenueControlClient = revenueControlClient;
            _locationDataProvider.OnLanesUpdated += OnLocationServiceLanesUpdated;
            _locationDataProvider.OnLotsUpdated += OnLocationServiceLotsUpdated;
            _analyticsTracker = analyticsTracker;
            _callCenterService = callCenterService;
        }

        /// <summary>
        /// Lots is filled with the active lots and the search is rerun, but FilteredLots is then
        /// reset to every active lot, so the window opens with the full list. Lanes is replaced by
        /// reference with the caller's collection.
        /// </summary>
        public void Load(ObservableCollection<Lot> lots, ObservableCollection<Lane> lanes, Call call = null)
        {
            _call = call;
            _callEnded = _eventAggregator.GetEvent<CallEndedEvent>().Subscribe(callEnded =>
            {
                if (_call == null) return;
                _call.Ended = callEnded.Ended;
            });
            InvalidateLots(lots);
            FilteredLots.Clear();
            FilteredLots.AddRange(Lots);
            OnPropertyChanged(nameof(IsLotsExists));
            Lanes = lanes;
            OnPropertyChanged(nameof(Lanes));
        }

        private void OnLocationServiceLotsUpdated(object sender, ObservableCollection<Lot> e)
        {
            InvalidateLots(e);
        }


        private void OnLocationServiceLanesUpdated(object sender, ObservableCollection<Lane> e)
        {
            InvalidateLanes(e);
        }

        private void InvalidateLots(IEnumerable<Lot> lots)
        {
            Lots.Clear();
            // Inactive lots are dropped; for example, three incoming lots with one inactive leave
            // two in Lots, and the search then rebuilds FilteredLots from those two.
            Lots.AddRange(lots.Where(x => x.IsActive));
            // The SearchCommand getter returns a new command, so this check succeeds and the
            // current search text is applied to the new lots.
            if (SearchCommand is ICommand command)
            {
                command.Execute(Search);
            }

            OnPropertyChanged("FilteredLots");
            OnPropertyChanged(nameof(IsLotsExists));
        }

        private void InvalidateLanes(ObservableCollection<Lane> lanes)
        {
            Lanes = lanes;
            OnPropertyChanged("Lanes");
            RefreshSelectedLotLanes();
        }

        public ICommand LaneSelectedCommand =>
            new ErrorHandlingDelegateCommand<Lane>(lane =>
            {
                // Nothing is published unless both a lot and a lane are chosen; the held call may
                // be null and is passed through as it is.
                if (SelectedLot == null || lane == null)
                    return;

                _logger.LogInformation("Selected lot: {@Lot}, lane: {@Lane}", SelectedLot, lane);

                _eventAggregator.GetEvent<LocationCallEvent>().Publish(new ResolvedLocationEventArgs()
                {
                    Call = _call,
                    Lot = SelectedLot,
                    Lane = lane
                });
                _analyticsTracker.TrackEvent(AnalyticsEventType.LocationDirectoryLaneSelected);
            });

        public ICommand ReCallCommand =>
            new Prism.Commands.DelegateCommand<Lane>(async lane =>
                {
                    if (SelectedLot == null || lane == null)
                        return;
                    try
                    {
                        // IsExecuting is reset in finally, so the busy state clears even when the
                        // await throws.
                        IsExecuting = true;
                        await ExecuteCommand<ExecuteActionRequest>(SelectedLot, lane);
                    }
                    finally
                    {
                        IsExecuting = false;
                    }
                },
                lane => IsAmanoOneRevenueDeviceConfigured());

        public bool IsAmanoOneRevenueDeviceConfigured()
        {
            // A device qualifies only when the lot has revenue control enabled, a revenue control
            // with the lot's manufacturer id exists and is integrated, and its lowercased name
            // equals the expected value. A missing match yields null and so false.
            if (SelectedLot == null)
                return false;

            Model.RevenueControl revenueControl;
            revenueControl = _callCenterService.RevenueControls.FirstOrDefault(rc =>
                rc.Id == SelectedLot.RevenueControlManufacturerId);
            return SelectedLot.RevenueControlEnabled && revenueControl?.IsIntegrated == true &&
                   revenueControl?.Name?.ToLower() == "amano one";
        }

        public ICommand SearchCommand =>
            new ErrorHandlingDelegateCommand<string>(search =>
            {
                // A lot matches when its number, name or address contains the text, ignoring case,
                // and null fields never match. For example, the text "main" matches a lot whose
                // address is "12 Main St". A new collection is assigned, so both FilteredLots and
                // IsLotsExists are raised.
                FilteredLots =
                    new ObservableCollection<Lot>(
                        Lots.Where(l => l.Number?.Contains(search, StringComparison.OrdinalIgnoreCase) == true || l.Name?.Contains(search, StringComparison.OrdinalIgnoreCase) == true || l.Address?.Contains(search, StringComparison.OrdinalIgnoreCase) == true));
                OnPropertyChanged(nameof(FilteredLots));
                OnPropertyChanged(nameof(IsLotsExists));
            });

        public override ICommand CloseCommand =>
            new ErrorHandlingDelegateCommand<LocationsWindow>(win =>
            {
                // The grid selection is cleared so the next opening starts with no lot selected.
                // Closing is allowed when no call is held or the call is manual.
                win.LotsGrid.UnselectAll();
                Search = "";
                FilteredLots.Clear();
                _call = null;
                _eventAggregator.GetEvent<CallEndedEvent>().Unsubscribe(_callEnded);
                base.CloseCommand.Execute(win);
            }, _ => _call == null || _call.IsManualCall);

        public ICommand AnonymousCallCommand =>
            new ErrorHandlingDelegateCommand<LocationsWindow>(win =>
            {
                // The call is published before CloseCommand runs, because closing sets _call to
                // null.
                _eventAggregator.GetEvent<AnonymousCallEvent>().Publish(_call);
                CloseCommand.Execute(win);
            });

        private async ValueTask<bool> ExecuteCommand<T>(
            Lot lot, Lane lane) where T : IRevenueControlCommandRequest
        {
            try
            {
                // The request is built with T's parameterless constructor and targets the lot and
                // lane with no call id. The command parameters address the lane by its facility
                // lane code.
                var request = (T)Activator.CreateInstance(typeof(T));

                request.LotId = lot.Id;
                request.LaneId = lane.Id;
                request.CallId = null;

                request.CommandParams = new AmanoOneExecuteActionCommandParams
                {
                    DeviceID = lane.FacilityLaneCode,
                    Command = AmanoOneCommand.ReCall
                };

                var response = await _revenueControlClient.ExecuteRevenueControlCommandAsync<Response>(request);

                if (!response.Success)
                {
                    // Error code and trace id are appended when present. With both, the text ends
                    // with "\n\nError code: X\nTrace ID: Y". With only a trace id, the extra
                    // newline still leaves a blank line before it.
                    var errorMessage = "An error occurred. Please try again later or contact support.";
                    if (!string.IsNullOrEmpty(response.ErrorCode))
                        errorMessage += "\n\nError code: " + response.ErrorCode;
                    if (!string.IsNullOrEmpty(response.TraceId))
                    {
                        if (string.IsNullOrEmpty(response.ErrorCode))
                            errorMessage += "\n";
                        errorMessage += "\nTrace ID: " + response.TraceId;
                    }

                    ErrorHelper.ShowError(errorMessage, "Recall AmanoOne device.", "Command handler.");
                    _logger.LogError(errorMessage);
                }

                // The method returns false on a failed response or an exception, and the error is
                // shown and logged in both cases.
                return response.Success;
            }
            catch (Exception ex)
            {
                ErrorHelper.ShowError(ex, "Recall AmanoOne device.", "Command handler.");
                _logger.LogError(ex, "Execute AmanoOne recall action command failed.");
            }

            return false;
        }

        /// <summary>
        /// Detaches the provider handlers attached in the constructor, so the provider no longer
        /// calls into this view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _locationDataProvider.OnLotsUpdated -= OnLocationServiceLotsUpdated;
            _locationDataProvider.OnLanesUpdated -= OnLocationServiceLanesUpdated;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
