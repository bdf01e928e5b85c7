/*
 * Loads three collections for the UI: lots, lanes and location iframe tabs. It keeps them current
 * through one SignalrCollectionUpdater per collection. StartAsync builds the three updaters at the
 * same time. Each updater gets its target collection, a delegate that fetches the full list with
 * its repository version, and a callback that raises the matching event on the UI thread. Destroy
 * disposes the updaters and empties the collections. The collection objects themselves are never
 * swapped, so consumers can keep one reference for the provider's whole lifetime.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using System.Threading.Tasks;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Microsoft.Extensions.Hosting;
using System.Linq;
using System.Windows;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class LocationDataProvider : ILocationDataProvider
    {
        private readonly ILocationClient _client;
        private readonly ILogger<LocationDataProvider> _logger;
        private readonly ISignalRService _signalRService;
        private readonly IRulesClient _rulesClient;
        private readonly IApplicationInfoProvider _appInfoProvider;
        private readonly IMapper _mapper;

        /// <summary>
        /// Each event passes the live collection instance, not a copy, and is raised through the
        /// WPF dispatcher, so handlers run on the UI thread.
        /// </summary>
        public event EventHandler<ObservableCollection<Lot>> OnLotsUpdated;
        public event EventHandler<ObservableCollection<Lane>> OnLanesUpdated;
        public event EventHandler<ObservableCollection<LocationIFrameTab>> OnLocationsIFramesUpdated;

        /// <summary>
        /// These stay null until the matching Fetch method has awaited CreateAsync. Destroy relies
        /// on that and uses null-conditional calls for updaters that were never created.
        /// </summary>
        private SignalrCollectionUpdater<Lot> _lotsSignalRUpdater;
        private SignalrCollectionUpdater<Lane> _lanesSignalRUpdater;
        private SignalrCollectionUpdater<LocationIFrameTab> _locationIFramesSignalRUpdater;

        /// <summary>
        /// The collections are created once and cleared in place by Destroy rather than replaced,
        /// so bindings and earlier event arguments keep pointing at the same object.
        /// </summary>
        public ObservableCollection<Lot> Lots { get; } = new ObservableCollection<Lot>();
        public ObservableCollection<Lane> Lanes { get; } = new ObservableCollection<Lane>();
        public ObservableCollection<LocationIFrameTab> LocationsIFrames { get; private set; } = new ObservableCollection<LocationIFrameTab>();

        public LocationDataProvider(ILocationClient client, ILogger<LocationDataProvider> logger, ISignalRService signalRService, IRulesClient rulesClient, IApplicationInfoProvider appInfoProvider, IMapper mapper)
        {
            _client = client;
            _logger = logger;
            _signalRService = signalRService;
            _rulesClient = rulesClient;
            _appInfoProvider = appInfoProvider;
            _mapper = mapper;
        }

        public async Task StartAsync()
        {
            _logger.LogInformation("Starting location data provider...");

            // The three fetches start here, before any await, so they run concurrently. If one
            // fails, Task.WhenAll still waits for the others and then rethrows, and updaters that
            // did succeed stay assigned.
            var tasks = new[]
            {
                FetchLanesAsync(),
                FetchLocationsAsync(),
                FetchLocationsIFramesAsync(),
            };
            await Task.WhenAll(tasks);
            _logger.LogInformation("Locations data provider started");
        }

        public void Destroy()
        {
            _logger.LogInformation("Stopping locations data provider...");
            // Updaters are disposed before the collections are cleared. Setting each field to null
            // means a second Destroy call skips the Dispose instead of repeating it.
            _lotsSignalRUpdater?.Dispose();
            _lotsSignalRUpdater = null;
            _lanesSignalRUpdater?.Dispose();
            _lanesSignalRUpdater = null;
            _locationIFramesSignalRUpdater?.Dispose();
            _locationIFramesSignalRUpdater = null;
            Lots.Clear();
            Lanes.Clear();
            LocationsIFrames.Clear();
            _logger.LogInformation("Locations data provider stopped");
        }

        private async Task FetchLocationsAsync()
        {
            // The first lambda fetches the whole list from the REST client and pairs it with the
            // server's repository version. The second lambda is the change callback for this
            // collection.
            _lotsSignalRUpdater = await SignalrCollectionUpdater<Lot>.CreateAsync(_signalRService, _rulesClient, _appInfoProvider, _mapper, Lots, async () =>
            {
                _logger.LogInformation("Fetching locations");
                GetLotsResponse response = await _client.GetLotsAsync();
                // A response with null Data becomes an empty list, so the updater never receives a
                // null entity list.
                var entities = response.Data?.ToList() ?? new();
                return (entities, response.RepositoryVersion);
            }, () =>
            {
                // Dispatcher.Invoke is synchronous, so the calling thread waits until every
                // OnLotsUpdated handler has finished on the UI thread. It also needs
                // Application.Current to exist.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnLotsUpdated?.Invoke(this, Lots);
                });
            }, null, true);
        }

        private async Task FetchLanesAsync()
        {
            _lanesSignalRUpdater = await SignalrCollectionUpdater<Lane>.CreateAsync(_signalRService, _rulesClient, _appInfoProvider, _mapper, Lanes, async () =>
            {
                _logger.LogInformation("Fetching lanes");
                GetLanesResponse response = await _client.GetLanesAsync();
                var entities = response.Data?.ToList() ?? new();
                return (entities, response.RepositoryVersion);
            }, () =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnLanesUpdated?.Invoke(this, Lanes);
                });
            }, null, true);
        }

        private async Task FetchLocationsIFramesAsync()
        {
            _locationIFramesSignalRUpdater = await SignalrCollectionUpdater<LocationIFrameTab>.CreateAsync(_signalRService, _rulesClient, _appInfoProvider, _mapper, LocationsIFrames, async () =>
            {
                _logger.LogInformation("Fetching locations iFrames");
                GetLocationsIFramesResponse response = await _client.GetLocationIFramesAsync();
                var entities = response.Data?.ToList() ?? new();
                return (entities, response.RepositoryVersion);
            }, () =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnLocationsIFramesUpdated?.Invoke(this, LocationsIFrames);
                });
            }, null, false);
        }
    }
}
