/*
 * Keeps the current customer configuration and updates it from two sources. StartAsync fetches it
 * through the client. SignalR events either trigger a refetch after a reconnect or deliver a new
 * config directly. Until the first load, Config is a default-constructed instance, and Destroy
 * detaches both handlers.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model.SignalR;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class CustomerConfigProvider : ICustomerConfigProvider
{
    private readonly ICustomerConfigClient _client;
    private readonly ISignalRService _signalRService;
    private readonly ILogger<CustomerConfigProvider> _logger;

    public CustomerConfig Config { get; private set; } = new();

    public CustomerConfigProvider(ICustomerConfigClient client, ISignalRService signalRService, ILogger<CustomerConfigProvider> logger)
    {
        _client = client;
        _signalRService = signalRService;
        _logger = logger;

        // The handlers are subscribed in the constructor, so events can change Config even before
        // StartAsync runs.
        _signalRService.OnReconnected += OnReconnected;
        _signalRService.OnCustomerConfigChangedEvent += OnCustomerConfigChanged;
    }

    public async Task LoadCustomerConfigAsync()
    {
        var config = await _client.GetCustomerConfigAsync();
        // A null result throws before the assignment, leaving Config unchanged.
        Config = config ?? throw new ApplicationException("Unable to fetch App config.");
    }

    public async Task StartAsync()
    {
        _logger.LogInformation("Starting CustomerConfigProvider...");

        await LoadCustomerConfigAsync();

        _logger.LogInformation("CustomerConfigProvider started");
    }

    public void Destroy()
    {
        _logger.LogInformation("Stopping CustomerConfigProvider...");

        _signalRService.OnReconnected -= OnReconnected;
        _signalRService.OnCustomerConfigChangedEvent -= OnCustomerConfigChanged;

        _logger.LogInformation("CustomerConfigProvider stopped");
    }

    /// <summary>
    /// Exceptions are logged and not rethrown, so a failed reload keeps the previous Config.
    /// </summary>
    private async Task OnReconnected(object sender, EventArgs e)
    {
        try
        {
            await LoadCustomerConfigAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Loading customer config failed.");
        }
    }

    // ReSharper disable once UnusedParameter.Local
    private void OnCustomerConfigChanged(object? sender, CustomerConfigChangedEvent e)
    {
        // The config is taken as delivered, without a call to the client.
        Config = e.Config;
    }
}
