/*
 * Shows a message by resolving WatchdogApp from the service provider, setting its Message and
 * calling Run. Every failure is logged rather than thrown, so callers such as the Squirrel
 * lifecycle hooks continue.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class UpdaterSysTrayService : IUpdaterSysTrayService
    {
        private readonly ILogger _logger;
        private readonly IServiceProvider _serviceProvider;

        public UpdaterSysTrayService(ILogger<UpdaterSysTrayService> logger, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
        }

        public void ShowTrayNotification(string message)
        {
            _logger.LogInformation($"Enter to the show tray notification {message}.");
            try
            {
                // GetRequiredService throws if WatchdogApp is not registered, and the catch below
                // handles that.
                var app = _serviceProvider.GetRequiredService<WatchdogApp>();
                app.Message = message;
                app.Run();
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Tray notification displaying failed.");
            }
            _logger.LogInformation("Exit from the show tray notification.");
        }
    }
}
