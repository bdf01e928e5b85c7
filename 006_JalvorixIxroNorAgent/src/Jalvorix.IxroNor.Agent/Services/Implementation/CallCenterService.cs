/*
 * Loads call-centre reference data at start-up into observable collections: call centres,
 * Parkonect credentials, revenue controls, ticket statuses and monitoring settings. Four of these
 * are kept current by SignalR collection updaters, whose callbacks raise the matching change event
 * on the WPF dispatcher. Once call centres load, each one's region hierarchy is fetched. The two
 * lookup methods walk up that hierarchy through parent links to find the nearest call centre or
 * credential for a region. StartAsync must complete before lookups; Destroy undoes its updaters,
 * ticket-save subscription and scheduled job, and empties the collections.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Jobs;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class CallCenterService : ICallCenterService
    {
        private readonly ICallCenterClient _client;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<CallCenterService> _logger;
        private readonly ISignalRService _signalRService;
        private readonly IRulesClient _rulesClient;
        private readonly IApplicationInfoProvider _appInfoProvider;
        private readonly IMapper _mapper;
        private readonly ISchedulerService _schedulerService;
        private readonly IWpfNotificationsService _notificationsService;

        /// <summary>
        /// Each updater is created by its Fetch method during StartAsync, fills the matching
        /// collection, and is disposed and nulled by Destroy.
        /// </summary>
        private SignalrCollectionUpdater<CallCenter> _callCenterSignalRUpdater;
        private SignalrCollectionUpdater<ParkonectCredential> _parkonectCredentialSignalRUpdater;
        private SignalrCollectionUpdater<RevenueControl> _revenueControlsSignalRUpdater;
        private SignalrCollectionUpdater<TicketStatus> _ticketStatusesSignalRUpdater;
        /// <summary>
        /// Repository version returned with the single monitoring-settings fetch; monitoring
        /// settings get no SignalR updater.
        /// </summary>
        private long _monitoringSettingsVersion;

        /// <summary>
        /// Token kept so Destroy can unsubscribe exactly this handler.
        /// </summary>
        private SubscriptionToken _saveTicketEvent;

        public CallCenterService(
            ICallCenterClient client,
            IEventAggregator eventAggregator,
            ILogger<CallCenterService> logger,
            ISignalRService signalRService,
            IRulesClient rulesClient,
            IApplicationInfoProvider appInfoProvider,
            IMapper mapper,
            ISchedulerService schedulerService,
            IWpfNotificationsService notificationsService
        )
        {
            _client = client;
            _eventAggregator = eventAggregator;
            _logger = logger;
            _signalRService = signalRService;
            _rulesClient = rulesClient;
            _appInfoProvider = appInfoProvider;
            _mapper = mapper;
            _schedulerService = schedulerService;
            _notificationsService = notificationsService;
        }

        public event EventHandler<ObservableCollection<CallCenter>> OnCallCentersUpdated;
        public event EventHandler<ObservableCollection<ParkonectCredential>> OnParkonectCredentialsUpdated;
        public event EventHandler<ObservableCollection<RevenueControl>> OnRevenueControlsUpdated;
        public event EventHandler<ObservableCollection<TicketStatus>> OnTicketStatusesUpdated;

        public async Task StartAsync()
        {
            _logger.LogInformation("Starting Call Center service...");

            // The five fetches run concurrently; if any throws, the await rethrows and the
            // subscription and job set-up below are skipped.
            await Task.WhenAll([
                FetchCallCentersAsync(),
                FetchParkonectCredentialsAsync(),
                FetchRevenueControlsAsync(),
                FetchMonitoringSettingsAsync(),
                FetchTicketStatusesAsync()
            ]);

            _saveTicketEvent = _eventAggregator.GetEvent<SaveTicketEvent>().Subscribe(ticket =>
            {
                // The save goes to the thread pool so the publisher of SaveTicketEvent is not held
                // up; faults are passed to the LogExceptions extension instead of going
                // unobserved.
                Task.Run(async () => await SaveTicket(ticket))
                    .LogExceptions();
            });

            // Paired with UnscheduleJob in Destroy.
            _schedulerService.ScheduleJob<UpdateAgentStatisticJob>(300);

            _logger.LogInformation("Call Center service started");
        }

        public void Destroy()
        {
            _logger.LogInformation("Stopping Call Center service...");

            // Null-conditional because a fetch may not have created its updater; nulling after
            // Dispose keeps a second Destroy from disposing twice.
            _callCenterSignalRUpdater?.Dispose();
            _callCenterSignalRUpdater = null;

            _parkonectCredentialSignalRUpdater?.Dispose();
            _parkonectCredentialSignalRUpdater = null;

            _revenueControlsSignalRUpdater?.Dispose();
            _revenueControlsSignalRUpdater = null;

            _ticketStatusesSignalRUpdater?.Dispose();
            _ticketStatusesSignalRUpdater = null;

            CallCenters.Clear();
            ParkonectCredentials.Clear();
            RevenueControls.Clear();
            TicketStatuses.Clear();
            MonitoringSettings.Clear();

            _eventAggregator.GetEvent<SaveTicketEvent>().Unsubscribe(_saveTicketEvent);

            _schedulerService.UnscheduleJob<UpdateAgentStatisticJob>();

            _logger.LogInformation("Call Center service stopped");
        }

        /// <summary>
        /// The collections are get-only and never replaced, so UI bindings stay valid while
        /// updaters and Destroy change them in place.
        /// </summary>
        public ObservableCollection<CallCenter> CallCenters { get; } = [];

        public ObservableCollection<ParkonectCredential> ParkonectCredentials { get; } = [];

        public ObservableCollection<RevenueControl> RevenueControls { get; } = [];
        public ObservableCollection<MonitoringSettings> MonitoringSettings { get; } = [];
        public ObservableCollection<TicketStatus> TicketStatuses { get; } = [];

        /// <summary>
        /// Keys are call centres whose hierarchy was returned; each value lists the region items
        /// whose HierarchyRootRegionId equals that centre's RegionId.
        /// </summary>
        public Dictionary<CallCenter, List<RegionHierarchyItem>> CallCentersRegionHierarchy { get; } = [];

        /// <summary>
        /// Returns a call centre on regionId if one exists. Otherwise it finds the first hierarchy
        /// list holding the region and climbs fkParent links within that list until a region with a
        /// call centre appears. Example: region 30 has parent 20, which has parent 10, and a centre
        /// sits on 10; the loop checks 30, then 20, then returns the centre on 10. Returns null if
        /// no list holds the region or the climb runs out.
        /// </summary>
        public CallCenter GetNearestCallCenterByRegion(long regionId)
        {
            var callCenter = CallCenters.FirstOrDefault(cc => cc.RegionId == regionId);

            if (callCenter is null)
            {
                RegionHierarchyItem regionHierarchy = null;
                CallCenter currentCallCenter = null;
                // Dictionary key order decides which hierarchy is used when several lists contain
                // the region.
                foreach (var cc in CallCentersRegionHierarchy.Keys)
                {
                    regionHierarchy = CallCentersRegionHierarchy[cc]
                        .FirstOrDefault(item => item.Id == regionId);

                    if (regionHierarchy is not null)
                    {
                        currentCallCenter = cc;
                        break;
                    }
                }

                if (regionHierarchy is null)
                {
                    return null;
                }

                var callCenterFound = false;
                long? targetRegionId = regionHierarchy.Id;

                while (!callCenterFound && targetRegionId is not null)
                {
                    callCenter = CallCenters.FirstOrDefault(cc => cc.RegionId == targetRegionId);
                    callCenterFound = callCenter is not null;

                    if (!callCenterFound)
                    {
                        // If the parent is not in this list, regionHierarchy becomes null, the
                        // loop ends and callCenter stays null.
                        regionHierarchy = CallCentersRegionHierarchy[currentCallCenter].FirstOrDefault(item => item.Id == regionHierarchy.fkParent);
                        targetRegionId = regionHierarchy?.Id;
                    }
                }

            }

            return callCenter;
        }

        /// <summary>
        /// Starts from the first item of the given centre's hierarchy and picks the longest
        /// hierarchy list that also contains that item. It climbs parents in that list, and at each
        /// region takes the nearest call centre and returns the first credential belonging to it.
        /// Returns null once the climb leaves the list.
        /// </summary>
        public ParkonectCredential GetCallCenterParkonectCredentials(long callCenterId)
        {
            var callCenter = CallCentersRegionHierarchy.Keys.FirstOrDefault(cc => cc.Id == callCenterId);

            if (callCenter is null)
            {
                // Centres whose hierarchy was missing at load time are absent from the dictionary
                // and end up here.
                throw new Exception($"Call center hierarchy not found for id='{callCenterId}'.");
            }

            // Lists come from GroupBy groups, which are never empty, so First cannot throw.
            var currentHierarchyItem = CallCentersRegionHierarchy[callCenter].First();

            var maxHierarchyItemsFound = 0;
            CallCenter maxHierarchyItemsCallCenter = null;
            // The centre's own list always contains the start item, so a centre is always chosen;
            // with equal counts the first in key order wins because the comparison is strict.
            foreach (var cc in CallCentersRegionHierarchy.Keys)
            {
                if (CallCentersRegionHierarchy[cc].FirstOrDefault(item => item.Id == currentHierarchyItem.Id) is not null
                    &&
                    CallCentersRegionHierarchy[cc].Count > maxHierarchyItemsFound
                )
                {
                    maxHierarchyItemsCallCenter = cc;
                    maxHierarchyItemsFound = CallCentersRegionHierarchy[cc].Count;
                }
            }

            var parkonectCredentialFound = false;
            while (!parkonectCredentialFound && currentHierarchyItem is not null)
            {
                var targetCallCenter = GetNearestCallCenterByRegion(currentHierarchyItem.Id);

                var parkonectCredential = ParkonectCredentials.FirstOrDefault(pc => pc.CallCenterId == targetCallCenter?.Id);

                if (parkonectCredential is not null)
                {
                    return parkonectCredential;
                }

                // Parents are looked up in the longest list, which is taken to reach furthest up
                // the hierarchy.
                currentHierarchyItem = CallCentersRegionHierarchy[maxHierarchyItemsCallCenter].FirstOrDefault(item => item.Id == currentHierarchyItem.fkParent);
            }

            return null;
        }

        /// <summary>
        /// Fetches the current agent statistic and publishes it to UpdateStatisticEvent
        /// subscribers.
        /// </summary>
        public async Task UpdateStatistic()
        {
            var agentStatistic = await _client.GetAgentStatisticAsync();
            _eventAggregator.GetEvent<UpdateStatisticEvent>().Publish(agentStatistic);
        }

        /// <summary>
        /// Runs on a thread pool thread, so each notification is marshalled to the UI dispatcher
        /// before the WPF notifications service is called.
        /// </summary>
        private async Task SaveTicket(Ticket ticket)
        {
            _logger.LogInformation("Save ticket {@TicketTitle}", ticket.Title);

            var result = await _client.SaveTicketAsync(ticket);

            if (!result)
            {
                _logger.LogWarning("Failed to save ticket {@TicketTitle}", ticket.Title);

                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    _notificationsService.Error(
                        string.IsNullOrEmpty(ticket.Title) ? "Failed to save ticket." : $"Failed to save ticket {ticket.Title}."
                    );
                });

                return;
            }

            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                _notificationsService.Success($"Ticket {ticket.Title} saved.");
            });

            _logger.LogInformation("Ticket {@TicketTitle} saved", ticket.Title);
        }

        private async Task FetchCallCentersAsync()
        {
            // CreateAsync gets the target collection, a loader returning items plus repository
            // version, and a callback run after updates; a null Data yields an empty list rather
            // than an error.
            _callCenterSignalRUpdater = await SignalrCollectionUpdater<CallCenter>.CreateAsync(
                _signalRService,
                _rulesClient,
                _appInfoProvider,
                _mapper,
                CallCenters,
                async () =>
                {
                    _logger.LogInformation("Fetching CallCenters");

                    var response = await _client.GetCallCentersAsync();
                    return (response.Data?.ToList() ?? [], response.RepositoryVersion);
                },
                () =>
                {
                    // Invoke is synchronous, so the callback returns only after UI handlers of
                    // OnCallCentersUpdated finish.
                    Application.Current.Dispatcher.Invoke(() =>
                        OnCallCentersUpdated?.Invoke(this, CallCenters)
                    );
                }
            );

            // The hierarchy is fetched only here. The update callback above only raises the event,
            // so later SignalR changes to call centres leave CallCentersRegionHierarchy as built
            // at start-up.
            await FetchCallCentersRegionHierarchyAsync([.. CallCenters]);
        }

        private async Task FetchCallCentersRegionHierarchyAsync(List<CallCenter> callCenters)
        {
            _logger.LogInformation("Fetching CallCenters region hierarchy");

            // RegionId is nullable and Value throws if any call centre lacks one; Distinct sends
            // each region once even when centres share it.
            var regionIds = callCenters.Select(cc => cc.RegionId.Value)
                .Distinct()
                .ToList();

            // Grouping by root region gives, for each requested region, every hierarchy item
            // beneath it; multiple rows per root are merged into one list.
            var groupedRegionHierarchy = (await _client.GetCallCenterRegionsHierarchyAsync(regionIds))
                .RegionsHierarchyList
                .GroupBy(rh => rh.HierarchyRootRegionId, rh => rh)
                .ToDictionary(gr => gr.Key, gr => gr.ToList());

            // Cleared before rebuilding; centres sharing a region get the same list instance.
            CallCentersRegionHierarchy.Clear();
            foreach (var callCenter in CallCenters)
            {
                if (groupedRegionHierarchy.TryGetValue(callCenter.RegionId.Value, out var regionsHierarchyItems) && regionsHierarchyItems is not null)
                {
                    CallCentersRegionHierarchy[callCenter] = regionsHierarchyItems;
                }
                else
                {
                    // A missing hierarchy is only logged; that centre gets no key, so the
                    // credential lookup throws for it.
                    _logger.LogError($"Regions hierarchy not found for call center '{callCenter.Id}' with region '{callCenter.RegionId}'");
                }
            }
        }

        private async Task FetchParkonectCredentialsAsync()
        {
            _parkonectCredentialSignalRUpdater = await SignalrCollectionUpdater<ParkonectCredential>.CreateAsync(
                _signalRService,
                _rulesClient,
                _appInfoProvider,
                _mapper,
                ParkonectCredentials,
                async () =>
                {
                    _logger.LogInformation("Fetching parkonect credentials");

                    var response = await _client.GetParkonectCredentialsAsync();
                    return (response.Data?.ToList() ?? [], response.RepositoryVersion);
                },
                () => Application.Current.Dispatcher.Invoke(() =>
                        OnParkonectCredentialsUpdated?.Invoke(this, ParkonectCredentials)
                )
            );
        }

        private async Task FetchRevenueControlsAsync()
        {
            _revenueControlsSignalRUpdater = await SignalrCollectionUpdater<RevenueControl>.CreateAsync(
                _signalRService,
                _rulesClient,
                _appInfoProvider,
                _mapper,
                RevenueControls,
                async () =>
                {
                    _logger.LogInformation("Fetching revenue controls");

                    var response = await _client.GetRevenueControlsAsync();
                    return (response.Data?.ToList() ?? [], response.RepositoryVersion);
                },
                () => Application.Current.Dispatcher.Invoke(() =>
                        OnRevenueControlsUpdated?.Invoke(this, RevenueControls)
                )
            );
        }

        /// <summary>
        /// A one-shot load with no updater: later server changes are not reflected until the
        /// service is restarted.
        /// </summary>
        private async Task FetchMonitoringSettingsAsync()
        {
            _logger.LogInformation("Fetching monitoring settings");

            var monitoringSettings = await _client.GetMonitoringSettingsAsync();

            // Items are appended without clearing first; Destroy is what empties the collection
            // between runs.
            MonitoringSettings.AddRange(monitoringSettings.Data?.ToList() ?? []);
            _monitoringSettingsVersion = monitoringSettings.RepositoryVersion;
        }

        private async Task FetchTicketStatusesAsync()
        {
            // Same updater pattern as the other collections, raising OnTicketStatusesUpdated on
            // the dispatcher after each update.
            _ticketStatusesSignalRUpdater = await SignalrCollectionUpdater<TicketStatus>.CreateAsync(
                _signalRService,
                _rulesClient,
                _appInfoProvider,
                _mapper,
                TicketStatuses,
                async () =>
                {
                    _logger.LogInformation("Fetching ticket statuses");

                    var response = await _client.GetTicketStatusesAsync();
                    return (response.Data?.ToList() ?? [], response.RepositoryVersion);
                },
                () => Application.Current.Dispatcher.Invoke(() =>
                        OnTicketStatusesUpdated?.Invoke(this, TicketStatuses)
                )
            );
        }
    }
}
