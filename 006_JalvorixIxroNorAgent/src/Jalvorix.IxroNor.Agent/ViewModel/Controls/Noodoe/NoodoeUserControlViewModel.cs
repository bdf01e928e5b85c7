/*
 * Composes a station view for one site. The constructor wraps the site for location details,
 * builds a current-station model, and fills NearbyStationList with one entry per station in the
 * site. Each entry is given the current station's selection. RefreshCommand reloads the current
 * station and then rebuilds the list, with IsLoading set for the duration.
 */
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe
{
    public class NoodoeUserControlViewModel : ViewModelBase
    {
        public NoodoeCurrentStationControlViewModel CurrentStation { get; private set; }
        public bool IsNearbyStationsAvailable
        {
            get
            {
                // The null-conditional makes a null list compare as false, and only entries whose
                // IsVisible is true count. For example, three stations with none visible gives
                // false.
                return NearbyStationList?.Count(station => station.IsVisible) > 0;
            }
        }
        public NoodoeLocationViewModel LocationInfo { get; private set; }

        public ObservableCollection<NoodoeStationControlViewModel> NearbyStationList { get; private set; } = new();

        private readonly IEventAggregator _eventAggregator;
        private readonly ITimeProvider _timeProvider;
        private readonly INoodoeClient _noodoeClient;

        public NoodoeUserControlViewModel(IEventAggregator eventAggregator,
            ITimeProvider timeProvider,
            INoodoeClient noodoeClient,
            Site noodoeSite)
        {
            _eventAggregator = eventAggregator;
            _timeProvider = timeProvider;
            _noodoeClient = noodoeClient;

            LocationInfo = new NoodoeLocationViewModel(noodoeSite);

            // LocationInfo and CurrentStation are created before UpdateNearbyStations because it
            // reads the site's stations and CurrentStation.SelectedStation.
            CurrentStation = new NoodoeCurrentStationControlViewModel(eventAggregator, _timeProvider, noodoeClient, noodoeSite);

            UpdateNearbyStations();
        }

        public ICommand RefreshCommand => new ErrorHandlingDelegateCommand<object>(async _ =>
        {
            IsLoading = true;
            try
            {
                // Awaited before the rebuild, so the new entries are built from whatever
                // SelectedStation holds after the update.
                await CurrentStation.UpdateStationInfoAsync();
                UpdateNearbyStations();
            }
            finally
            {
                // Cleared in finally, so a failed refresh still ends the loading state.
                IsLoading = false;
            }
        });

        private void UpdateNearbyStations()
        {
            // The list is replaced wholesale, so the existing entry objects are discarded on every
            // rebuild.
            NearbyStationList.Clear();

            NearbyStationList.AddRange(LocationInfo.Site.Stations.Select(station =>
                new NoodoeStationControlViewModel(_eventAggregator, _noodoeClient, station, CurrentStation.SelectedStation)));
        }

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
    }
}
