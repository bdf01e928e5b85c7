/*
 * One expandable row per station of a Noodoe site. The row hides itself when its station is the
 * one currently selected, and it fetches station details and the tariff when expanded. The
 * selection arrives through the SelectedStationChangedEvent Prism event and feeds IsVisible.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe
{
    public class NoodoeStationControlViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly INoodoeClient _noodoeClient;

        private SiteStationInfo _stationInfo;
        private SiteStationInfo _selectedStationInfo;

        private Station _station;

        private bool _isLoading;

        private bool _isExpanded;

        private Tariff _tariff;

        public NoodoeStationControlViewModel(IEventAggregator eventAggregator, INoodoeClient noodoeClient, SiteStationInfo siteStationInfo, SiteStationInfo selectedStationInfo)
        {
            _noodoeClient = noodoeClient;
            _eventAggregator = eventAggregator;
            StationInfo = siteStationInfo;
            SelectedStationInfo = selectedStationInfo;

            // Passing true keeps a strong reference to the handler. Every selection change updates
            // SelectedStationInfo, which raises IsVisible again.
            _eventAggregator.GetEvent<SelectedStationChangedEvent>().Subscribe((selectedStation) =>
            {
                SelectedStationInfo = selectedStation;
            }, true);
        }

        public SiteStationInfo StationInfo
        {
            get => _stationInfo;
            private set 
            { 
                _stationInfo = value; 
                OnPropertyChanged(nameof(StationInfo));
                // HeaderText and IsVisible are derived from StationInfo, so bindings are told to
                // read them again.
                OnPropertyChanged(nameof(HeaderText));
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public SiteStationInfo SelectedStationInfo
        {
            get => _selectedStationInfo;
            private set
            {
                _selectedStationInfo = value;
                OnPropertyChanged(nameof(SelectedStationInfo));
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public string HeaderText => $"Station {StationInfo?.StationID}";

        public Station Station { get => _station; private set { _station = value; OnPropertyChanged(nameof(Station)); } }

        public bool IsLoading { get => _isLoading; private set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }

        public bool IsExpanded 
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                // Runs on both expand and collapse, but LoadDetails makes no requests once a
                // station is held.
                AsyncHelper.RunSync(async () => await LoadDetails());
            }
        }

        public Tariff Tariff { get => _tariff; private set { _tariff = value; OnPropertyChanged(nameof(Tariff)); } }

        public async Task LoadDetails()
        {
            // The fetch repeats on later expansions for as long as the service has returned no
            // station. It is skipped when StationInfo is null, which leaves both values null.
            if (Station == null)
            {
                IsLoading = true;
                try
                {
                    var station = StationInfo != null ? await _noodoeClient.GetNoodoeStationAsync(StationInfo.StationID) : null;
                    var tariff = StationInfo != null ? await _noodoeClient.GetNoodoeStationTariffAsync(StationInfo.StationID) : null;
                    Station = station?.Station;
                    Tariff = tariff?.Tariff;
                }
                finally
                {
                    // Clears the flag even when a request throws.
                    IsLoading = false;
                }
            }
        }

        /// <summary>
        /// The row is visible when nothing is selected, or when the selected station's ID differs
        /// from this row's. For example, selecting station 5 hides only the row for station 5.
        /// </summary>
        public bool IsVisible => _selectedStationInfo != null ? _selectedStationInfo?.StationID != _stationInfo?.StationID : true;
    }
}
