/*
 * Keeps UI-bound collections of rule sets, problems, fields and Power Automate integrations in
 * step with the server. StartAsync launches one SignalrCollectionUpdater per data kind, all
 * running concurrently. Each updater receives the shared client, SignalR service, mapper and the
 * collection it fills, plus a loader that returns items with a repository version and a callback
 * that raises the matching event on the WPF dispatcher. The problem and issue loaders return no
 * items and version -1, and Problems is refreshed through ReloadCollectionAsync inside their
 * callbacks. FetchLotIssuesAsync and FetchLotProblemsAsync are one-off queries that bypass the
 * updaters, and Destroy disposes every updater and empties the exposed collections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class RulesService : IRulesService
    {
        private readonly IRulesClient _client;
        private readonly ILogger<RulesService> _logger;
        private readonly ISignalRService _signalRService;
        private readonly IApplicationInfoProvider _appInfoProvider;
        private readonly IMapper _mapper;
        private readonly ICustomerConfigProvider _customerConfig;
        private readonly IWpfNotificationsService _wpfNotificationsService;

        /// <summary>
        /// Each field is set once its CreateAsync finishes and is nulled by Destroy. The problems
        /// field is also read from the problems and issues callbacks, so it may be null when a
        /// notification arrives.
        /// </summary>
        private SignalrCollectionUpdater<RuleSet>? _ruleSetsSignalRUpdater;
        private SignalrCollectionUpdater<Problem>? _problemsSignalRUpdater;
        private SignalrCollectionUpdater<Issue>? _issuesSignalRUpdater;
        private SignalrCollectionUpdater<Field>? _fieldsSignalRUpdater;
        private SignalrCollectionUpdater<PowerAutomateIntegration>? _powerAutomateIntegrationsSignalRUpdater;

        public event EventHandler<ObservableCollection<RuleSet>>? OnRuleSetsUpdated;
        public event EventHandler<ObservableCollection<Problem>>? OnProblemsUpdated;
        public event EventHandler<ObservableCollection<Field>>? OnFieldsUpdated;
        public event EventHandler<ObservableCollection<PowerAutomateIntegration>>? OnPowerAutomateIntegrationsUpdated;

        /// <summary>
        /// These instances are never replaced. Updaters fill them in place and the events pass them
        /// as the argument, so bindings and handlers can keep the reference.
        /// </summary>
        public ObservableCollection<RuleSet> RuleSets { get; } = new ObservableCollection<RuleSet>();
        public ObservableCollection<Problem> Problems { get; } = new ObservableCollection<Problem>();
        public ObservableCollection<Field> Fields { get; } = new ObservableCollection<Field>();
        public ObservableCollection<PowerAutomateIntegration> PowerAutomateIntegrations { get; } = new ObservableCollection<PowerAutomateIntegration>();

        public RulesService(
            IRulesClient client,
            ILogger<RulesService> logger,
            ISignalRService signalRService,
            IApplicationInfoProvider appInfoProvider,
            IMapper mapper,
            ICustomerConfigProvider customerConfig,
            IWpfNotificationsService wpfNotificationsService)
        {
            _client = client;
            _logger = logger;
            _signalRService = signalRService;
            _appInfoProvider = appInfoProvider;
            _mapper = mapper;
            _customerConfig = customerConfig;
            _wpfNotificationsService = wpfNotificationsService;
        }

        /// <summary>
        /// All fetches are started before any is awaited, so they run concurrently. Power Automate
        /// integrations are fetched only when the customer config enables them. If a fetch throws,
        /// Task.WhenAll rethrows after all have finished, and updaters created by the other fetches
        /// stay assigned.
        /// </summary>
        public async Task StartAsync()
        {
            Task ruleSetsTask = FetchRuleSetsAsync();
            Task problemsTask = FetchProblemsAsync();
            Task issuesTask = FetchIssuesAsync();
            Task fieldsTask = FetchFieldsAsync();
            if (_customerConfig.Config.PowerAutomateEnabled)
            {
                Task powerAutomateIntegrationsTask = FetchPowerAutomateIntegrationsAsync();
                await Task.WhenAll(ruleSetsTask, problemsTask, issuesTask, fieldsTask, powerAutomateIntegrationsTask);
            }
            else
            {
                await Task.WhenAll(ruleSetsTask, problemsTask, issuesTask, fieldsTask);
            }
        }

        /// <summary>
        /// A failed response with a non-empty message shows that message globally; one with an
        /// empty message shows nothing. Either way the caller gets the list built from Data, or an
        /// empty list when Data is null, so failures never surface as null.
        /// </summary>
        public async Task<IEnumerable<LotIssue>> FetchLotIssuesAsync(long lotId)
        {
            _logger.LogInformation("Fetching lot issues");
            var response = await _client.GetLotIssuesAsync(lotId);
            if (!response.Success && !string.IsNullOrEmpty(response.Message))
                _wpfNotificationsService.ErrorGlobal(response.Message);
            return response.Data?.ToList() ?? new List<LotIssue>();
        }

        /// <summary>
        /// Follows the same pattern as FetchLotIssuesAsync, scoped to one rule set within the lot.
        /// </summary>
        public async Task<IEnumerable<Problem>> FetchLotProblemsAsync(long lotId, long ruleSetId)
        {
            _logger.LogInformation("Fetching lot problems");
            var response = await _client.GetLotProblemsAsync(lotId, ruleSetId);
            if (!response.Success && !string.IsNullOrEmpty(response.Message))
                _wpfNotificationsService.ErrorGlobal(response.Message);
            return response.Data?.ToList() ?? new List<Problem>();
        }

        /// <summary>
        /// Nulling each field after Dispose makes a second Destroy call skip the updaters, and
        /// makes the problems and issues callbacks return early. The issues collection is not
        /// cleared here because it is a local instance created in FetchIssuesAsync.
        /// </summary>
        public void Destroy()
        {
            _ruleSetsSignalRUpdater?.Dispose();
            _ruleSetsSignalRUpdater = null;
            _problemsSignalRUpdater?.Dispose();
            _problemsSignalRUpdater = null;
            _issuesSignalRUpdater?.Dispose();
            _issuesSignalRUpdater = null;
            _fieldsSignalRUpdater?.Dispose();
            _fieldsSignalRUpdater = null;
            _powerAutomateIntegrationsSignalRUpdater?.Dispose();
            _powerAutomateIntegrationsSignalRUpdater = null;

            RuleSets.Clear();
            Problems.Clear();
            Fields.Clear();
            PowerAutomateIntegrations.Clear();
        }

        private async Task FetchRuleSetsAsync()
        {
            _ruleSetsSignalRUpdater = await SignalrCollectionUpdater<RuleSet>.CreateAsync(
                _signalRService,
                _client,
                _appInfoProvider,
                _mapper,
                RuleSets,
                async () =>
                {
                    _logger.LogInformation("Fetching rule sets");
                    GetRuleSetsResponse response = await _client.GetRuleSetAsync();
                    var ruleSets = response.Data?.ToList() ?? new List<RuleSet>();
                    // The cast gives the tuple the IEnumerable element type that the loader
                    // delegate returns. RepositoryVersion travels with the items it came from.
                    return ((IEnumerable<RuleSet>)ruleSets, response.RepositoryVersion);
                },
                () =>
                {
                    // Dispatcher.Invoke raises the event synchronously on the WPF UI thread,
                    // whatever thread the updater calls back on.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnRuleSetsUpdated?.Invoke(this, RuleSets);
                    });
                }
            );
        }

        private async Task FetchProblemsAsync()
        {
            var collectionUpdater = await SignalrCollectionUpdater<Problem>.CreateAsync(
                _signalRService,
                _client,
                _appInfoProvider,
                _mapper,
                Problems,
                () => Task.FromResult<(IEnumerable<Problem>, long)>((Enumerable.Empty<Problem>(), -1)),
                async (long version) =>
                {
                    // -1 is the placeholder version returned by the loader above. The null check
                    // covers a notification that arrives before the assignment below runs, or
                    // after Destroy.
                    if (version == -1 || _problemsSignalRUpdater == null) return;
                    await _problemsSignalRUpdater.ReloadCollectionAsync();
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnProblemsUpdated?.Invoke(this, Problems);
                    });
                }
            );
            // The field is assigned only after CreateAsync returns, which is why the callback
            // above must tolerate a null field.
            _problemsSignalRUpdater = collectionUpdater;
        }

        private async Task FetchIssuesAsync()
        {
            var collectionUpdater = await SignalrCollectionUpdater<Issue>.CreateAsync(
                _signalRService,
                _client,
                _appInfoProvider,
                _mapper,
                new ObservableCollection<Issue>(),
                () => Task.FromResult<(IEnumerable<Issue>, long)>((Enumerable.Empty<Issue>(), -1)),
                async (long version) =>
                {
                    // Issue notifications reload the problems updater, not this one, and raise
                    // OnProblemsUpdated, so subscribers see an issue change as a Problems refresh.
                    // The null check matters because both updaters are created concurrently by
                    // StartAsync.
                    if (version == -1 || _problemsSignalRUpdater == null) return;
                    await _problemsSignalRUpdater.ReloadCollectionAsync();
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnProblemsUpdated?.Invoke(this, Problems);
                    });
                }
            );
            _issuesSignalRUpdater = collectionUpdater;
        }

        private async Task FetchFieldsAsync()
        {
            _fieldsSignalRUpdater = await SignalrCollectionUpdater<Field>.CreateAsync(
                _signalRService,
                _client,
                _appInfoProvider,
                _mapper,
                Fields,
                async () =>
                {
                    _logger.LogInformation("Fetching fields");
                    GetFieldsResponse response = await _client.GetFieldsAsync();
                    var fields = response.Data?.ToList() ?? new List<Field>();
                    return ((IEnumerable<Field>)fields, response.RepositoryVersion);
                },
                () =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnFieldsUpdated?.Invoke(this, Fields);
                    });
                },
                "FieldSet"
            );
        }

        private async Task FetchPowerAutomateIntegrationsAsync()
        {
            // This updater is created only when StartAsync finds PowerAutomateEnabled. Otherwise
            // the field stays null, Destroy skips it, and PowerAutomateIntegrations is never
            // filled by this class.
            _powerAutomateIntegrationsSignalRUpdater = await SignalrCollectionUpdater<PowerAutomateIntegration>.CreateAsync(
                _signalRService,
                _client,
                _appInfoProvider,
                _mapper,
                PowerAutomateIntegrations,
                async () =>
                {
                    _logger.LogInformation("Fetching Power Automate integrations");
                    GetPowerAutomateIntegrationsResponse response = await _client.GetPowerAutomateIntegrationsAsync();
                    var integrations = response.Data?.ToList() ?? new List<PowerAutomateIntegration>();
                    return ((IEnumerable<PowerAutomateIntegration>)integrations, response.RepositoryVersion);
                },
                () =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnPowerAutomateIntegrationsUpdated?.Invoke(this, PowerAutomateIntegrations);
                    });
                }
            );
        }
    }
}
