/*
 * Holds descriptive facts about the running agent (assembly version, process bitness, OS, machine
 * and Windows user) and resolves which IxroNor service the agent talks to. InitializeAsync takes
 * the service address from the registry, an older registry value, or a setup dialog. It normalises
 * that address to scheme, host and port, stores it back in the registry and points the client at
 * it. It then asks the service for the call center type and maps the URL host to a display name
 * through a fixed host table, falling back to the localhost entry.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class ApplicationInfoProvider : IApplicationInfoProvider
    {
        private readonly IIxroNorClient _client;
        private readonly IxroNorRegistryHelper _registryHelper;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Keys are service hosts matched exactly against Uri.Host; the matching value becomes
        /// AppName.
        /// </summary>
        private readonly Dictionary<string, string> _companies = new()
        {
            {"desk.northwind.example", "Northwind Desk"},
            {"admin.contoso.example", "Contoso"},
            {"admin.fabrikam.example", "Fabrikam"},
            {"admin.tailspin.example", "Tailspin"}, 
            {"admin.wingtip.example", "Wingtip"},
            {"admin.litware.example","Litware"}, 
            {"admin.proseware.example", "Proseware"}, 
            {"admin.woodgrove.example", "Woodgrove"}, 
            {"admin.fourthcoffee.example", "Fourth Coffee"}, 
            {"admin.treyresearch.example", "Trey Research"}, 
            {"localhost", LocalhostName},
            {"admin.adatum.example", "Adatum"},
            {"ipp.airport.example", SacramentoAirportName },
            {"admin.margie.example","Margie Travel"},
        };

        public const string SacramentoAirportName = "Airport";
        
        public string Version { get; }
        /// <summary>
        /// Reflects the bitness of the current process, not of the operating system.
        /// </summary>
        public string Architecture => Environment.Is64BitProcess ? "x64" : "x86";
        public string OsVersion => Environment.OSVersion.VersionString;
        public string MachineName => Environment.MachineName;
        public string WindowsUserName => Environment.UserName;
        public string WindowsUserDomain => Environment.UserDomainName;
        public string DeploymentKey { get; private set; }
        public string AppName { get; private set; } = "IxroNor";
        public string Domain { get; private set; } = "localhost";
        public const string LocalhostName = "IxroNor";
        public Uri IxroNorUrl { get; private set; } = new Uri("http://localhost:21093");
        public string AgentSip { get; set; } = "";
        public CCType CallCenterType { get; set; }


        public ApplicationInfoProvider(IIxroNorClient client, IxroNorRegistryHelper registryHelper, IDialogService dialogService)
        {
            _client = client;
            _registryHelper = registryHelper;
            _dialogService = dialogService;

            // Empty string when the assembly carries no version.
            Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";
        }

        public async Task InitializeAsync()
        {
            // Ixronor Service url
            var baseUrl = _registryHelper.ServiceUrl;
            
            if (string.IsNullOrEmpty(baseUrl))
            {
                // Falls back to the older registry value; when one is found, that registry data is
                // deleted, and the address is kept because it is written to ServiceUrl further
                // down.
                baseUrl = _registryHelper.GrmServiceUrl;
                if (!string.IsNullOrEmpty(baseUrl)) _registryHelper.DeleteJalvorixRegistry();
            }

            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = GetSettingsFromSetupDialog();
            }

            // Reached with null only when the setup dialog was cancelled or closed without a
            // verified address.
            if (baseUrl == null)
            {
                throw new NullReferenceException("Service url apply failed");
            }

            var url = new UriBuilder(baseUrl) { Path = null }.Uri;
            IxroNorUrl = url;
            _registryHelper.ServiceUrl = url.ToString();
            _client.SetServiceUrl(url);
            
            // Runs after the client has been given the new URL, since it queries the service.
            await UpdateCallCenterTypeAsync();

            // An unknown host falls back to "localhost", whose entry maps to LocalhostName, so the
            // indexer on the next line always finds its key.
            Domain =_companies.ContainsKey(url.Host)? url.Host : "localhost";
            AppName = _companies[Domain];

            // Adds CustomerName to the global log context so later log events carry the resolved
            // AppName.
            GlobalLogContext.PushProperty("CustomerName", AppName);
        }

        public async Task UpdateCallCenterTypeAsync()
        {
            // A null response leaves CallCenterType at its previous value.
            var testConnectionResponse = await _client.GetTestConnectionResponse();

            if (testConnectionResponse != null)
            {
                CallCenterType = testConnectionResponse.CallCenterType;
            }
        }

        private string GetSettingsFromSetupDialog()
        {
            string url = null;

            var dialog = _dialogService.IxroNorUrlDialog;

            // If the dialog's DataContext is not an ICloseWindow<Uri>, no handler is attached and
            // the method returns null once the dialog is closed.
            if (dialog.DataContext is ICloseWindow<Uri> viewModel)
            {
                viewModel.Close += uri =>
                {
                    if (uri == null)
                    {
                        url = null;
                        dialog.Close();
                        return;
                    }

                    // The candidate URL is set on the client so the availability check targets it;
                    // the check blocks the UI thread until it completes.
                    _client.SetServiceUrl(uri);
                    var isAvailable = _client.IsServiceRunning().GetAwaiter().GetResult();
                    if (isAvailable)
                    {
                        url = uri.ToString();
                        dialog.Close();
                        return;
                    }

                    // When the service is unreachable, the dialog stays open and shows an error,
                    // so another address can be entered.
                    var context = (SetupIxroNorUrlViewModel)dialog.DataContext;
                    context.ErrorMessage = $"Service is unavailable";
                    context.IsError = true;
                };
            }

            dialog.ShowDialog();

            return url;
        }
    }
}
