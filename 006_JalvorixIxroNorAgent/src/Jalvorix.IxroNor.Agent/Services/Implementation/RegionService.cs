/*
 * Loads the regions into an observable collection through a SignalR collection updater. It keeps
 * GlobalRegion pointing at the first region whose fkParent is null. Each time the updater
 * invalidates the collection, the callback runs on the UI dispatcher, raises OnRegionsUpdated and
 * then recomputes GlobalRegion.
 */
using System.Collections.ObjectModel;
using System.Windows;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class RegionService(
    ICallCenterClient client,
    ILogger<RegionService> logger,
    ISignalRService signalRService,
    IRulesClient rulesClient,
    IApplicationInfoProvider appInfoProvider,
    IMapper mapper) : IRegionService
{
    public event EventHandler<ObservableCollection<Region>>? OnRegionsUpdated;
    public ObservableCollection<Region> Regions { get; } = [];
    /// <summary>
    /// Set only in the invalidation callback and cleared by Destroy; NotificationsService reads it
    /// in its StartAsync to pick the global time zone offset.
    /// </summary>
    public Region? GlobalRegion { get; private set; }

    private SignalrCollectionUpdater<Region>? _regionSignalRUpdater;

    public async Task StartAsync()
    {
        logger.LogInformation("Starting region service...");

        await FetchRegionsAsync();

        logger.LogInformation("Region service started");
    }

    public void Destroy()
    {
        logger.LogInformation("Stopping region service...");

        _regionSignalRUpdater?.Dispose();
        _regionSignalRUpdater = null;
        // Regions keeps its items; only the updater and GlobalRegion are reset.
        GlobalRegion = null;

        logger.LogInformation("Region service stopped");
    }

    private async Task FetchRegionsAsync()
    {
        _regionSignalRUpdater = await SignalrCollectionUpdater<Region>.CreateAsync(
            signalRService,
            rulesClient,
            appInfoProvider,
            mapper,
            Regions,
            loadFunc: async () =>
            {
                logger.LogInformation("Fetching regions and select global region");
                var regionResponse = await client.GetRegionsAsync();
                // A null Data yields an empty list rather than an error.
                var selectedRegions = regionResponse.Data?.ToList() ?? new List<Region>();

                return (selectedRegions, regionResponse.RepositoryVersion);
            },
            invalidateCollectionAction: () => Application.Current.Dispatcher.Invoke(() =>
            {
                // Handlers run before GlobalRegion is recomputed, so during the event they still
                // see its previous value.
                OnRegionsUpdated?.Invoke(this, Regions);
                GlobalRegion = Regions.Where(region => region.fkParent == null).FirstOrDefault();
            }));
    }
}
