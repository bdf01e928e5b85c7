/*
 * Holds the WebRTC server settings fetched from the client. It loads them on StartAsync and again
 * whenever the SignalR service reports a reconnect, until Destroy removes that subscription.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class WebRtcConfigProvider : IWebRtcConfigProvider
    {
        private readonly IWebRtcClient _client;
        private readonly ISignalRService _signalRService;
        private readonly ILogger<WebRtcConfigProvider> _logger;

        public WebRtcConfigProvider(IWebRtcClient client, ISignalRService signalRService, ILogger<WebRtcConfigProvider> logger)
        {
            _client = client;
            _signalRService = signalRService;
            _logger = logger;
            // Subscribes to OnReconnected so config is reloaded after reconnect
            _signalRService.OnReconnected += OnReconnected;
        }

        /// <summary>
        /// Starts as an empty WebRtcServerConfig, so anything that reads it before the first
        /// successful load sees defaults rather than null.
        /// </summary>
        public WebRtcServerConfig Config { get; private set; } = new WebRtcServerConfig();

        public async Task LoadWebRtcConfigAsync()
        {
            var config = await _client.GetSettings();
            // A null result throws and leaves the previously loaded Config in place.
            if (config == null)
            {
                throw new ApplicationException("Unable to fetch WebRtc config.");
            }

            Config = config;
        }

        public async Task StartAsync()
        {
            _logger.LogInformation("Starting WebRtcConfigProvider...");
            await LoadWebRtcConfigAsync();
            _logger.LogInformation("WebRtcConfigProvider started");
        }

        public void Destroy()
        {
            _logger.LogInformation("Stopping WebRtcConfigProvider...");

            _signalRService.OnReconnected -= OnReconnected;
            
            _logger.LogInformation("WebRtcConfigProvider stopped");
        }

        /// <summary>
        /// Refetches the settings after each reconnect; a null result throws from here just as it
        /// does during StartAsync.
        /// </summary>
        private async Task OnReconnected(object sender, EventArgs e)
        {
            await LoadWebRtcConfigAsync();
        }
    }
}
