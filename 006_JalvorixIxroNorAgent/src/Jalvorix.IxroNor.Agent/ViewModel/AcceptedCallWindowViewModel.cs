/*
 * View model for a window that describes one accepted call and its resolved location, and lets the
 * agent either open the landing page for that call or dismiss it. The constructor only stores its
 * inputs. Load fills every display text and subscribes to CallEndedEvent, so the status turns to
 * "Ended" when the same session ends. The open command publishes AcceptedCallStartedEvent with the
 * location and the call, unless ILocationIncidentWindowStateProvider reports that the landing page
 * is already open. Both commands close the window passed to them as the command parameter.
 */
using System;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class AcceptedCallWindowViewModel : ViewModelBase
    {
        private readonly ILocationIncidentWindowStateProvider _locationIncidentWindowStateProvider;
        private readonly IWpfNotificationsService _notificationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<AcceptedCallWindowViewModel> _logger;

        /// <summary>
        /// May be null, which Load shows as "Not resolved".
        /// </summary>
        private readonly ResolvedLocationEventArgs _resolvedLocationEventArgs;
        private Model.Call _call;
        private string _callText = string.Empty;
        private string _locationText = string.Empty;
        private string _laneText = string.Empty;
        private string _stationText = string.Empty;
        private string _callStatus = string.Empty;
        /// <summary>
        /// Only Load sets these flags, and only to true, so the lane and station rows stay hidden
        /// when that data is absent.
        /// </summary>
        private bool _laneVisible;
        private bool _stationVisible;
        private string _startTime;

        public string CallText
        {
            get => _callText;
            set
            { 
                _callText = value;
                OnPropertyChanged(nameof(CallText));
            }
        }

        public string LocationText
        {
            get => _locationText;
            set
            {
                _locationText = value;
                OnPropertyChanged(nameof(LocationText));
            }
        }

        public string LaneText
        {
            get => _laneText;
            set
            {
                _laneText = value;
                OnPropertyChanged(nameof(LaneText));
            }
        }

        public string StationText
        {
            get => _stationText;
            set
            {
                _stationText = value;
                OnPropertyChanged(nameof(StationText));
            }
        }

        public bool LaneVisible
        {
            get => _laneVisible;
            set
            {
                _laneVisible = value;
                OnPropertyChanged(nameof(LaneVisible));
            }
        }

        public bool StationVisible
        {
            get => _stationVisible;
            set
            {
                _stationVisible = value;
                OnPropertyChanged(nameof(StationVisible));
            }
        }

        public string StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;
                OnPropertyChanged(nameof(StartTime));
            }
        }

        public string CallStatus
        {
            get => _callStatus;
            set
            {
                _callStatus = value;
                OnPropertyChanged(nameof(CallStatus));
            }
        }

        public AcceptedCallWindowViewModel(
            ILocationIncidentWindowStateProvider locationIncidentWindowStateProvider,
            IWpfNotificationsService notificationService,
            IEventAggregator eventAggregator,
            ILogger<AcceptedCallWindowViewModel> logger,
            ResolvedLocationEventArgs resolvedLocationEventArgs,
            Model.Call call
        )
        {
            _locationIncidentWindowStateProvider = locationIncidentWindowStateProvider;
            _notificationService = notificationService;
            _eventAggregator = eventAggregator;
            _logger = logger;
            _resolvedLocationEventArgs = resolvedLocationEventArgs;
            _call = call;
        }

        public void Load()
        {
            // The subscription is made in Load, not in the constructor, so status updates begin
            // only once Load has run.
            _eventAggregator.GetEvent<CallEndedEvent>().Subscribe(OnCallEnded);

            CallText = _call.CallerUri ?? "No caller information";

            CallStatus = _call.Ended is not null ? "Ended" : "Ongoing";

            // The format hh:mm tt is a 12-hour clock, so a start of 14:05 local time shows as
            // "02:05 PM" under an English culture. When Started has no value, the current local
            // time is used.
            StartTime = $"{(_call.Started.HasValue ? _call.Started.Value.ToLocalTime() : DateTime.Now):hh:mm tt}";

            if (_resolvedLocationEventArgs is not null)
            {
                var lot = _resolvedLocationEventArgs.Lot;
                var lane = _resolvedLocationEventArgs.Lane;
                var station = _resolvedLocationEventArgs.Station;

                // Falls back from DisplayName to Name to a fixed text, and shows that text too
                // when Lot is null.
                LocationText = lot?.DisplayName ?? lot?.Name ?? "No display name";

                if (lane is not null)
                {
                    LaneVisible = true;
                    LaneText = lane.Type ?? "No lane type";
                }

                if (station is not null)
                {
                    StationVisible = true;
                    StationText = station.StationID;
                }
            }
            else
            {
                LocationText = "Not resolved";
            }
        }

        /// <summary>
        /// Each read of this property builds a new command. When the landing page is already open,
        /// the agent is warned and this window stays open.
        /// </summary>
        public ICommand OpenLandingPageCommand =>
        new ErrorHandlingDelegateCommand<System.Windows.Window>(win =>
        {
            if (_locationIncidentWindowStateProvider.IsOpened)
            {
                _notificationService.Warning("The landing page is already opened. Save incident and try again");

                return;
            }

            // The payload is a tuple of the resolved location, which may be null, and the call.
            var payload = (_resolvedLocationEventArgs, _call);
            _eventAggregator.GetEvent<AcceptedCallStartedEvent>().Publish(payload);

            _logger.LogInformation("Agent open landing page for second accepted call {SessionId}", _call.SessionId);

            win.Close();
        }, null);

        /// <summary>
        /// Dismissing only logs, warns and closes the window; no event is published for the call.
        /// </summary>
        public ICommand DismissCallCommand =>
        new ErrorHandlingDelegateCommand<System.Windows.Window>((win) =>
        {
            _logger.LogInformation("Agent dismiss second accepted call {SessionId}", _call.SessionId);

            _notificationService.Warning($"Accepted call dismissed, no incident for call {_call.SessionId} will be created");

            win.Close();
        }, null);

        private void OnCallEnded(Model.Call call)
        {
            // The event carries any call that ends; only a matching SessionId updates this window.
            if (call.SessionId != _call.SessionId)
            {
                return;
            }

            CallStatus = "Ended";
        }
    }
}
