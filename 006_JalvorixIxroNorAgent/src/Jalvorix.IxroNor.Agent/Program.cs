/*
 * Configures and starts the agent process. Main fixes the culture to en-US and parses the command
 * line into StartupOptions. The parsed flags decide whether the process runs in service mode,
 * which changes one configuration value. Main then fills a ServiceCollection in two passes:
 * RegisterServices layers the JSON configuration, binds settings through RegisterSettings and
 * registers clients and services, and RegisterUi adds windows and view models. Finally it resolves
 * SquirrelAwareApp and then Bootstrap, and hands the parsed options to Bootstrap.Start.
 */
using System.Globalization;
using AutoMapper;
using CommandLine;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using RestSharp;
using Squirrel.SimpleSplat;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.DataAccess.Implementation;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Services.Implementation.Analytics;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.Softphone;
using Jalvorix.IxroNor.Agent.Softphone.StatusManagement;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.Extensions;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.View.Controls;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.View.SplashScreens;
using Jalvorix.IxroNor.Agent.ViewModel;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;
using Jalvorix.IxroNor.Agent.ViewModel.LocationIncident;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Agent.ViewModel.SplashScreens;
using Jalvorix.IxroNor.CC4All.Helpers;
using Jalvorix.IxroNor.MultiVideoStream.Axxon;
using Jalvorix.IxroNor.MultiVideoStream.Extensions;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;

namespace Jalvorix.IxroNor.Agent
{
    /// <summary>
    /// Holds only static members; Main is the process entry point and the other methods fill the
    /// shared ServiceCollection.
    /// </summary>
    class Program
    {
        /// <summary>
        /// UI objects created on the main thread need a single-threaded apartment, and WPF windows
        /// refuse to be built on an MTA thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Every thread that has not set its own culture uses en-US, so number and date
            // formatting and resource lookup do not follow the machine's locale.
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("en-US");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("en-US");

            // CommandLineParser's Value is null when parsing fails, so parsedArgs may be null
            // here.
            var parsedArgs = Parser.Default.ParseArguments<StartupOptions>(args).Value;

            var services = new ServiceCollection();
            
            // Service mode needs successfully parsed arguments with FirstRun or StartAsService
            // set; with unparseable arguments, parsedArgs is null and isService is false.
            var isService = parsedArgs != null && (parsedArgs.FirstRun || parsedArgs.StartAsService); 
            RegisterServices(services, isService);

            RegisterUi(services);

            // The instance is resolved only so it gets constructed; the result is not kept.
            _ = services.BuildServiceProvider().GetRequiredService<SquirrelAwareApp>();

            var bootstrapper = services.BuildServiceProvider().GetRequiredService<Bootstrap>();
            // WithParsed invokes Start only when parsing succeeds, so with invalid arguments Main
            // returns without starting anything.
            Parser.Default.ParseArguments<StartupOptions>(args).WithParsed(bootstrapper.Start);
        }

        private static void RegisterServices(IServiceCollection services, bool isService)
        {
            // Later sources override earlier keys, so settings.local.json wins over settings.json.
            // The first two files are required and the local one is optional; all three reload on
            // change.
            var configurationBuilder = new ConfigurationBuilder()
                .AddJsonFile("Settings/logger.json", false,true)
                .AddJsonFile("Settings/settings.json", false, true)
                .AddJsonFile("Settings/settings.local.json", true, true);

            if (isService)
            {
                // Added after the JSON files, so in service mode this value overrides any
                // ElasticBufferBaseFilename set in them and gives this process its own buffer file
                // name.
                configurationBuilder.AddInMemoryCollection(new Dictionary<string, string?>()
                {
                    ["JalvorixLogging:ElasticBufferBaseFilename"] = "./logs/watchdoglogselasticbuffer",
                });
            }

            // The files are read here; a missing required file throws at this point, before any
            // service is registered.
            var configuration = configurationBuilder.Build();
            
            
            RegisterSettings(services,configuration);

            services.AddUtils(configuration);
            services.AddCc4All(configuration);
            services.AddMultiVideoStreaming();
            
            // Transient, so each resolution receives a separate RestClient.
            services.AddTransient(provider => new RestClient());
            
            services.AddSingleton<IxroNorClient>();
            // The interface registrations below resolve the one concrete IxroNorClient singleton
            // instead of registering IxroNorClient as their implementation. Within one provider,
            // every client interface therefore shares a single instance; AddSingleton<IFoo,
            // IxroNorClient> would create one instance per interface.
            services.AddSingleton<IIxroNorClient>(sp => sp.GetRequiredService<IxroNorClient>());
            
            services.AddSingleton<ILocationClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<IRulesClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<ICallCenterClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<IIncidentClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<IOcraClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<IParkingBaseIntegrationClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<IMitteClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<IParkchirpClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<IInexClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<INotificationsClient>(sp => sp.GetRequiredService<IxroNorClient>());

            services.AddSingleton<IRevenueControlClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<ICallCenterLiteClient>(sp => sp.GetRequiredService<IxroNorClient>());
            services.AddSingleton<ICustomerConfigClient>(sp => sp.GetRequiredService<IxroNorClient>());

            services.AddSingleton<IVoiceBotClient>(sp => sp.GetRequiredService<IxroNorClient>());

            services.AddSingleton<INoodoeClient>(sp => sp.GetRequiredService<IxroNorClient>());
            
            services.AddSingleton<ISmsClient>(sp => sp.GetRequiredService<IxroNorClient>());
            
            services.AddSingleton<IAxxonClient>(sp => sp.GetRequiredService<IxroNorClient>());

            services.AddSingleton<IWebRtcClient>(sp => sp.GetRequiredService<IxroNorClient>());

            services.AddSingleton<IVoicePlatformClient>(sp => sp.GetRequiredService<IxroNorClient>());

            services.AddSingleton<IVoiceBotService, VoiceBotService>();
            
            services.AddSingleton<SquirrelLogger>();

            // Transient, so each resolution in Main builds a fresh Bootstrap with its
            // dependencies.
            services.AddTransient<Bootstrap>();
            services.AddSingleton<WatchDog>();

            // Only mappings defined in these three profiles are known to the mapper; mapping any
            // other type pair fails when it is attempted.
            services.AddAutoMapper(config =>
            {
                config.AddProfile<RulesProfile>();
                config.AddProfile<ReceiptProfile>();
                config.AddProfile<SignalRProfile>();
            });
            services.AddTransient<TeamsProcessWatcher>();
            services.AddTransient<IxroNorRegistryHelper>();

            services.AddTransient<SquirrelAwareApp>();
            services.AddTransient<IUpdateService, UpdateService>();
            services.AddSingleton<IAppStateService, AppStateService>();
            services.AddSingleton<IApplicationInfoProvider, ApplicationInfoProvider>();
            services.AddSingleton<ISignalRService, SignalRService>();
            services.AddSingleton<IAuthenticationService, AuthenticationService>();
            services.AddSingleton<IInitializationService, InitializationService>();
            services.AddTransient<IDialogService, DialogService>();
            services.AddSingleton<ITaskbarService, TaskbarService>();
            services.AddSingleton<IUpdaterSysTrayService, UpdaterSysTrayService>();
            services.AddSingleton<ILocationService, LocationService>();
            services.AddSingleton<ILocationDataProvider, LocationDataProvider>();
            services.AddSingleton<IRulesService, RulesService>();
            services.AddSingleton<ICallHistoryGridSettingsService, CallHistoryGridSettingsService>();
            services.AddSingleton<ICallCenterHistoryGridSettingsService, CallCenterHistoryGridSettingsService>();
            services.AddSingleton<ICallCenterService, CallCenterService>();
            services.AddSingleton<IIncidentVideoStorageService, IncidentVideoStorageService>();
            services.AddSingleton<IIncidentService, IncidentService>();
            services.AddSingleton<IRevenueControlFactory, RevenueControlFactory>();

            services.AddSingleton<IWpfNotificationsService, WpfNotificationsService>();
            services.AddSingleton<IExternalDependenciesChecker, ExternalDependenciesChecker>();
            services.AddSingleton<IQueueMonitorService, QueueMonitorService>();

            // The three concrete call services are registered under their own types and not as
            // ICallService, which resolves only to DynamicCallService.
            services.AddSingleton<Cc4AllExtendedCallService>();
            services.AddSingleton<Cc4AllCallService>();
            services.AddSingleton<IxroNorSipCallService>();
            services.AddSingleton<ICallService, DynamicCallService>();

            services.AddSingleton<ISoftphoneService, SoftphoneService>();
            services.AddSingleton<ISoftphoneAgentStatusManager, SoftphoneAgentStatusManager>();

            services.AddTransient<IControlFactory, ControlFactory>();
            services.AddSingleton<INotificationsService, NotificationsService>();
            services.AddSingleton<IRegionService, RegionService>();
            services.AddSingleton<ICallCenterTimeOffsetProvider, CallCenterTimeOffsetProvider>();
            services.AddSingleton<ILocationIncidentWindowStateProvider, LocationIncidentWindowStateProvider>();
            
            // This section is bound immediately to pass the settings object into the tracker
            // registration. RegisterSettings binds the same section again for IOptions consumers.
            services.AddAmplitudeAnalyticsTracker(configuration.GetSection("Amplitude").Get<AmplitudeSettings>()!);

            services.AddSingleton<ICustomerConfigProvider, CustomerConfigProvider>();
            services.AddSingleton<IWebRtcConfigProvider, WebRtcConfigProvider>();

            services.AddSingleton<IAutofillHandlersRegistry, AutofillHandlersRegistry>();
            services.AddSingleton<IAutofillingDataPublisher, AutofillingDataPublisher>();
            services.AddSingleton<IIPParkingCommandService, IPParkingCommandService>();

            services.AddSingleton<IWorkflowTracker, WorkflowTracker>();

            services.AddSingleton<IWindowFactory, WindowFactory>();

            //NOTE: Unfortunately, register Squirrel.Logger is static, and not instance-based.
            //But it means that we can register it twice - first globally, and then locally. 
            var sp = services.BuildServiceProvider();
            // Squirrel keeps this factory and calls it only when it needs a logger, so
            // SquirrelLogger is resolved lazily from sp. The provider sp is built from the
            // registrations made up to this point.
            SquirrelLocator.CurrentMutable.Register(() => sp.GetRequiredService<SquirrelLogger>(), typeof(Squirrel.SimpleSplat.ILogger));


        }

        /// <summary>
        /// Registers windows, dialogs and their view models. Singleton windows are reused for every
        /// resolution from the same provider, while transient ones are created anew each time they
        /// are requested.
        /// </summary>
        private static void RegisterUi(IServiceCollection services)
        {
            // WatchdogApp and App are singletons, so each provider creates at most one of each
            // application object.
            services.AddSingleton<WatchdogApp>();

            services.AddSingleton<App>();

            services.AddTransient<NotifyIconViewModel>();

            //Update to the latest one
            services.AddTransient<UpdateDialog>();
            // The update and splash screen windows are singletons, but their view models are
            // transient and are created per resolution.
            services.AddSingleton<UpdateScreenWindow>();
            services.AddTransient<UpdateScreenWindowViewModel>();
            services.AddSingleton<SplashScreenWindow>();
            services.AddTransient<SplashScreenWindowViewModel>();
            services.AddTransient<SetupIxroNorUrlDialog>();

            // MainWindow is transient, so every resolution opens a new window with a new view
            // model.
            services.AddTransient<MainWindow>();
            services.AddTransient<MainWindowViewModel>();
            
            services.AddTransient<LoginUserControl>();
            services.AddTransient<LoginUserControlViewModel>();

            services.AddTransient<LocationsWindow>();
            services.AddTransient<LocationsWindowViewModel>();

            services.AddTransient<AnonymousCallWindow>();
            services.AddTransient<AnonymousCallWindowViewModel>();

            services.AddTransient<LocationIncidentWindow>();
            services.AddTransient<LocationIncidentWindowViewModel>();

            services.AddTransient<ReceiptDialog>();
            services.AddTransient<ReceiptDialogViewModel>();

            services.AddTransient<SupportDialog>();
            services.AddTransient<SupportDialogViewModel>();

            services.AddTransient<CreateTicketDialog>();
            services.AddTransient<CreateTicketDialogViewModel>();

            // HistoryWindow is a singleton, so later requests return the same window object
            // instead of a second copy.
            services.AddSingleton<HistoryWindow>();
            services.AddTransient<HistoryWindowViewModel>();

            services.AddTransient<NotificationsWindowViewModel>();
            // NotificationsWindow is registered as a singleton after its transient view model;
            // registration order does not matter to the container.
            services.AddSingleton<NotificationsWindow>();

            services.AddTransient<SmsDialog>();
            services.AddTransient<SmsDialogViewModel>();
        }

        /// <summary>
        /// Makes the built configuration injectable and binds named sections to options types.
        /// Binding happens lazily when an IOptions&lt;T&gt; is first read, and a missing section
        /// yields an object with default property values.
        /// </summary>
        private static void RegisterSettings(IServiceCollection services,IConfiguration configuration)
        {
            // Registers the instance under IConfiguration, the declared parameter type, so
            // consumers ask for IConfiguration.
            services.AddSingleton(_ => configuration);
            services.Configure<AppSettings>(configuration.GetSection("App"));
            services.Configure<IxroNorSettings>(configuration.GetSection("IxroNor"));
            services.Configure<SignalRSettings>(configuration.GetSection("SignalR"));
            services.Configure<TickerSettings>(configuration.GetSection("Ticker"));
            services.Configure<UpdateSettings>(configuration.GetSection("Update"));
            // The AzureAd section binds to AzureSettings; the section name and the type name
            // differ, so search for both when changing it.
            services.Configure<AzureSettings>(configuration.GetSection("AzureAd"));
            services.Configure<UpdateSettings>(configuration.GetSection("Update"));
            services.Configure<ConfluenceSettings>(configuration.GetSection("Confluence"));
            services.Configure<ParkonectSettings>(configuration.GetSection("Parkonect"));
            services.Configure<AmplitudeSettings>(configuration.GetSection("Amplitude"));
            // Unlike the other sections, this one keeps the Settings suffix in its configuration
            // key.
            services.Configure<WebRtcSettings>(configuration.GetSection("WebRtcSettings"));
        }
    }
}
