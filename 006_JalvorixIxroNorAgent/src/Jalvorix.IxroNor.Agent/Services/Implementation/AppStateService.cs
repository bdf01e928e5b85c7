
/*
 * Coordinates the agent's application-level lifecycle. InitializeAsync lets the application info
 * provider resolve the service address. StartAsync starts the location, rules, call center,
 * region, customer config, WebRTC config and notification services concurrently, and Destroy tears
 * them down. The only ordering StartAsync imposes is that notifications start after the region
 * service has finished starting; everything else runs in parallel, and the method completes once
 * all of them have finished. GetAgentSip reads the SIP value held by the application info
 * provider.
 */
namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class AppStateService : IAppStateService
    {
        private readonly AppSettings _settings;
        private readonly IIxroNorClient _client;
        private readonly IxroNorRegistryHelper _registryHelper;
        private readonly IDialogService _dialogService;
        private readonly ILocationService _locationService;
        private readonly IRulesService _rulesService;
        private readonly ICallCenterService _callCenterService;
        private readonly ILogger<AppStateService> _logger;
        private readonly IApplicationInfoProvider _appInfoProvider;
        private readonly IRegionService _regionService;
        private readonly INotificationsService _notificationsService;
        private readonly ICustomerConfigProvider _customerConfigProvider;
        private readonly IWebRtcConfigProvider _webRtcConfigProvider;

        public AppStateService(IOptions<AppSettings> settings, 
            IIxroNorClient client, 
            IxroNorRegistryHelper registryHelper, 
            IDialogService dialogService,
            ILocationService locationService,
            IRulesService rulesService,
            ICallCenterService callCenterService,
            ILogger<AppStateService> logger,
            INotificationsService notificationsService,
            IRegionService regionService,
            IApplicationInfoProvider appInfoProvider,
            ICustomerConfigProvider customerConfigProvider,
            IWebRtcConfigProvider webRtcConfigProvider)
        {
            _settings = settings.Value;
            _client = client;
            _registryHelper = registryHelper;
            _dialogService = dialogService;
            _locationService = locationService;
            _rulesService = rulesService;
            _callCenterService = callCenterService;
            _logger = logger;
            _appInfoProvider = appInfoProvider;
            _notificationsService = notificationsService;
            _regionService = regionService;
            _customerConfigProvider = customerConfigProvider;
            _webRtcConfigProvider = webRtcConfigProvider;
        }

        public async Task InitializeAsync()
        {
            await _appInfoProvider.InitializeAsync();
        }

        public async Task StartAsync()
        {
            _logger.LogInformation("Starting Application service...");

            var stopwatch = Stopwatch.StartNew();

            // Each StartAsync call is made without awaiting, so these six services start
            // concurrently; their tasks are awaited further down.
            var locationServiceTask = _locationService.StartAsync();
            var rulesServiceTask = _rulesService.StartAsync();
            var callCenterServiceTask = _callCenterService.StartAsync();

            var regionServiceTask = _regionService.StartAsync();
            var customerConfigTask = _customerConfigProvider.StartAsync();
            var webRtcConfigTask = _webRtcConfigProvider.StartAsync();

            // Notifications are started only after the region service task completes. If the
            // region service fails, the exception surfaces here, before notifications start and
            // before the other tasks are awaited.
            await regionServiceTask;

            var notificationServiceTask = _notificationsService.StartAsync();

            // WhenAll waits for every remaining task; if any fails, await rethrows the first
            // exception and the elapsed-time log below is skipped.
            await Task.WhenAll(locationServiceTask, rulesServiceTask, callCenterServiceTask, customerConfigTask, notificationServiceTask, webRtcConfigTask);

            stopwatch.Stop();
            
            _logger.LogInformation("Application service started {ElapsedMilliseconds} ms", stopwatch.ElapsedMilliseconds);
        }

        public void Destroy()
        {
            _logger.LogInformation("Stopping Application service...");

            // Destroy is synchronous and calls each service in turn, so an exception from one
            // leaves the services after it undestroyed.
            _locationService.Destroy();
            _rulesService.Destroy();
            _callCenterService.Destroy();
            _notificationsService.Destroy();
            _regionService.Destroy();
            _customerConfigProvider.Destroy();
            _webRtcConfigProvider.Destroy();
            
            _logger.LogInformation("Application service stopped");
        }

        public string GetAgentSip()
        {
            // Returns the provider's current value, which is an empty string until something
            // assigns AgentSip.
            return _appInfoProvider.AgentSip;
        }
    }
}
