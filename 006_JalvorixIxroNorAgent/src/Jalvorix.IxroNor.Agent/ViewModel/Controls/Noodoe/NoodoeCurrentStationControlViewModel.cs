/*
 * Shows the currently selected Noodoe station: its details, its tariff, its maintenance flag and
 * the charge sessions that fall in a chosen date range. A station change arrives through a Prism
 * event, which reloads the station, the tariff and the sessions in that order. The range comes
 * either from a preset TimeFrame, which UpdateTimeRange turns into From and To, or from editing
 * From or To directly, which switches the preset to Custom. Either path ends in LoadSessions. The
 * _isFilterChanging flag lets UpdateTimeRange write both dates without each write starting a load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe
{
    public class NoodoeCurrentStationControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Fixed set of presets: the private constructor means only the static instances exist, and
        /// UpdateTimeRange compares them by reference. Type holds the display text.
        /// </summary>
        public class TimeFrame
        {
            public string Type { get; private set; }

            private TimeFrame(string type)
            {
                Type = type;
            }

            public static readonly TimeFrame Custom = new TimeFrame("Custom");
            public static readonly TimeFrame Today = new TimeFrame("Today");
            public static readonly TimeFrame Yesterday = new TimeFrame("Yesterday");
            public static readonly TimeFrame CurrentWeek = new TimeFrame("Current week");
            public static readonly TimeFrame LastWeek = new TimeFrame("Last week");
            public static readonly TimeFrame CurrentMonth = new TimeFrame("Current month");
            public static readonly TimeFrame LastMonth = new TimeFrame("Last month");
        }
        
        private readonly IEventAggregator _eventAggregator;
        private readonly ITimeProvider _timeProvider;
        private readonly INoodoeClient _noodoeClient;

        private bool _isLoading;

        private SiteStationInfo _selectedStation;
        private Station _station;

        private Tariff _tariff;

        IReadOnlyList<NoodoeChargeSessionViewModel> _sessions = new List<NoodoeChargeSessionViewModel>();

        private bool _isMaintenance = false;


        private bool _isFilterChanging;

        private DateTime _from;
        private DateTime _to;

        private TimeFrame _selectedTimeFrame = TimeFrame.Today;

        public NoodoeCurrentStationControlViewModel(IEventAggregator eventAggregator, ITimeProvider timeProvider, INoodoeClient noodoeClient, Site noodoeSite)
        {
            _eventAggregator = eventAggregator;
            _timeProvider = timeProvider;
            _noodoeClient = noodoeClient;
            Site = noodoeSite;
            AvailableTimeFrames = new List<TimeFrame>
            {
                TimeFrame.Custom,
                TimeFrame.Today,
                TimeFrame.Yesterday,
                TimeFrame.CurrentWeek,
                TimeFrame.LastWeek,
                TimeFrame.CurrentMonth,
                TimeFrame.LastMonth
            }.ToList();
            // Goes through the setter, so Today's range is computed and LoadSessions is called. No
            // station is selected yet, so the load sets an empty list.
            SelectedTimeFrame = TimeFrame.Today;

            // Passing true makes Prism keep a strong reference to the handler. An event with the
            // same StationID as the current one, including both being null, is ignored, so
            // publishing the same selection again does not refetch.
            _eventAggregator.GetEvent<SelectedStationChangedEvent>().Subscribe(async (selectedStation) =>
            {
                if (SelectedStation?.StationID == selectedStation?.StationID)
                {
                    return;
                }

                SelectedStation = selectedStation;
                await UpdateStationInfoAsync();
            }, true);

            _eventAggregator.GetEvent<SetMaintenanceModeEvent>().Subscribe(isMaintenance =>
            {
                IsMaintenance = isMaintenance;
            }, true);
        }

        public bool IsLoading { get => _isLoading; set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }

        public SiteStationInfo SelectedStation { get => _selectedStation; private set { _selectedStation = value; OnPropertyChanged(nameof(SelectedStation)); } }

        public Station Station { get => _station; private set { _station = value; OnPropertyChanged(nameof(Station)); OnPropertyChanged(nameof(IsStationSelected)); } }

        public Tariff Tariff { get => _tariff; private set { _tariff = value; OnPropertyChanged(nameof(Tariff)); } }

        public bool IsMaintenance
        {
            get => _isMaintenance;
            set
            {
                _isMaintenance = value;
                OnPropertyChanged(nameof(IsMaintenance));
            }
        }

        public bool IsStationSelected => Station != null;

        public IReadOnlyList<NoodoeChargeSessionViewModel> Sessions
        {
            get => _sessions;
            private set
            {
                _sessions = value;
                OnPropertyChanged(nameof(Sessions));
                OnPropertyChanged(nameof(IsSessionsEmpty));
            }
        }

        public bool IsSessionsEmpty => !Sessions.Any();

        public DateTime From
        {
            get => _from;
            set
            {
                _from = value;
                OnPropertyChanged(nameof(From));

                // While UpdateTimeRange is writing a preset range, the date is only stored. An
                // edit from outside switches the preset to Custom and reloads. The load is not
                // awaited, so the setter returns before it finishes.
                if (_isFilterChanging) return;
                SelectedTimeFrame = TimeFrame.Custom;
                LoadSessions();
            }
        }

        public DateTime To
        {
            get => _to;
            set
            {
                _to = value;
                OnPropertyChanged(nameof(To));

                if (_isFilterChanging) return;
                SelectedTimeFrame = TimeFrame.Custom;
                LoadSessions();
            }
        }

        public List<TimeFrame> AvailableTimeFrames { get; private set; }

        public TimeFrame SelectedTimeFrame
        {
            get => _selectedTimeFrame;
            set
            {
                _selectedTimeFrame = value;
                OnPropertyChanged(nameof(SelectedTimeFrame));

                // Custom matches no branch in UpdateTimeRange, so choosing it keeps the current
                // dates and only reloads.
                if (_isFilterChanging) return;
                UpdateTimeRange();
                LoadSessions();
            }
        }

        public Site Site { get; set; }

        public async Task UpdateStationInfoAsync()
        {
            IsLoading = true;
            try
            {
                // Clears the previous station's sessions before the station requests, so they are
                // not shown while the new data loads.
                Sessions = new List<NoodoeChargeSessionViewModel>();

                // With no selection, both calls are skipped, and the station, tariff and
                // maintenance flag fall back to null, null and false.
                var station = SelectedStation != null ? await _noodoeClient.GetNoodoeStationAsync(SelectedStation.StationID) : null;
                var tariff = SelectedStation != null ? await _noodoeClient.GetNoodoeStationTariffAsync(SelectedStation.StationID) : null;

                IsMaintenance = station?.Station?.Settings?.MaintenanceMode ?? false;
                Station = station?.Station;
                Tariff = tariff?.Tariff;

                await LoadSessions();
            }
            finally 
            { 
                // Resets the flag even when a request throws; LoadSessions also clears it on its
                // normal path.
                IsLoading = false; 
            }
        }

        public ICommand RefreshCommand => new ErrorHandlingDelegateCommand<object>(async _ =>
        {
            // The interval check is made here. An inverted interval sets the error state and skips
            // the load.
            if (From > To)
            {
                IsError = true;
                ErrorMessage = "Incorrect interval";
                IsLoading = false;
                return;
            }

            IsError = false;
            ErrorMessage = "";
            await LoadSessions();
        });

        private async Task LoadSessions()
        {
            IsLoading = true;
            var response = SelectedStation != null ? await _noodoeClient.GetNoodoeStationChargeSessionsAsync(SelectedStation.StationID, From, To) : null;
            // A response without Data gives an empty list rather than null, so IsSessionsEmpty
            // keeps working. Each session is wrapped in a row model that loads its own details
            // when expanded.
            Sessions = response?.Data != null ? response.Data.Select(x => new NoodoeChargeSessionViewModel(x.ChargeSessionID, _noodoeClient)).ToList() : new List<NoodoeChargeSessionViewModel>();
            IsLoading = false;
        }

        private void UpdateTimeRange()
        {
            _isFilterChanging = true;
            // Uses local time, so day, week and month boundaries follow the machine's time zone.
            var now = _timeProvider.Now.LocalDateTime;
            if (SelectedTimeFrame == TimeFrame.Today)
            {
                To = now;
                From = To.Date;
            }
            else if (SelectedTimeFrame == TimeFrame.Yesterday)
            {
                // Yesterday ends one millisecond before today's midnight, at 23:59:59.999, and
                // starts at that day's midnight.
                To = now.Date.AddMilliseconds(-1);
                From = To.Date;
            }
            else if (SelectedTimeFrame == TimeFrame.CurrentWeek)
            {
                To = now;
                // DayOfWeek counts Sunday as 0, so weeks start on Sunday. On Wednesday the 10th,
                // From is Sunday the 7th at midnight.
                From = To.AddDays(-(int)To.DayOfWeek).Date;
            }
            else if (SelectedTimeFrame == TimeFrame.LastWeek)
            {
                // On Wednesday the 10th, stepping back 3 days gives Sunday the 7th; its midnight
                // minus 1 ms gives Saturday the 6th at 23:59:59.999 as To. Six days before that,
                // Sunday the 1st at midnight, is From.
                To = now.AddDays(-(int)now.DayOfWeek).Date.AddMilliseconds(-1);
                From = To.AddDays(-6).Date;
            }
            else if (SelectedTimeFrame == TimeFrame.CurrentMonth)
            {
                To = now;
                // On the 15th, stepping back 14 days reaches the 1st, whose midnight is From.
                From = To.AddDays(-To.Day + 1).Date;
            }
            else if (SelectedTimeFrame == TimeFrame.LastMonth)
            {
                // Take the 15th of a month that follows a 28-day month. The 1st at midnight minus
                // 1 ms gives the previous month's 28th at 23:59:59.999 as To. Going back To.Day,
                // which is 28 days, lands one millisecond before that month's start. Adding 1 ms
                // gives its 1st at midnight as From.
                To = now.AddDays(-now.Day + 1).Date.AddMilliseconds(-1);
                From = To.AddDays(-To.Day).AddMilliseconds(1);
            }
            _isFilterChanging = false;
        }
    }
}
