using Microsoft.Extensions.Logging;
using Prism.Events;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Softphone.Messages;

namespace Jalvorix.IxroNor.Agent.Softphone.StatusManagement;

/// <summary>
/// Keeps the agent's call-centre-lite queue and agent status on the server in step with the softphone:
/// logged in and available while active, status requests passed on, logged out when deactivated.
/// </summary>
public class SoftphoneAgentStatusManager : ISoftphoneAgentStatusManager
{
    private readonly ICallCenterLiteClient _callCenterLiteClient;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILogger<SoftphoneAgentStatusManager> _logger;
    private SubscriptionToken? _statusChangeRequestToken;

    public SoftphoneAgentStatusManager(
        ICallCenterLiteClient callCenterLiteClient,
        IEventAggregator eventAggregator,
        ILogger<SoftphoneAgentStatusManager> logger)
    {
        _callCenterLiteClient = callCenterLiteClient;
        _eventAggregator = eventAggregator;
        _logger = logger;
    }

    public async Task Activate()
    {
        _statusChangeRequestToken?.Dispose();
        _statusChangeRequestToken = _eventAggregator
            .GetEvent<SoftphoneAgentStatusChangeRequestEvent>()
            .Subscribe(status => _ = SetAgentStatusAsync(ToCclAgentStatus(status)));

        await SetQueueStatusAsync(CCLQueueStatus.LoggedIn);
        await SetAgentStatusAsync(CCLAgentStatus.Available);
    }

    public async Task Deactivate()
    {
        _statusChangeRequestToken?.Dispose();
        _statusChangeRequestToken = null;

        await SetAgentStatusAsync(CCLAgentStatus.NotAvailable);
        await SetQueueStatusAsync(CCLQueueStatus.LoggedOut);
    }

    private static CCLAgentStatus ToCclAgentStatus(SoftphoneAgentStatus status) => status switch
    {
        SoftphoneAgentStatus.Available => CCLAgentStatus.Available,
        SoftphoneAgentStatus.Busy => CCLAgentStatus.Busy,
        _ => CCLAgentStatus.NotAvailable
    };

    private async Task SetAgentStatusAsync(CCLAgentStatus status)
    {
        try
        {
            var response = await _callCenterLiteClient.SetAgentStatus(new SetCCLAgentStatusRequest { AgentStatus = status });
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError("Failed to set softphone agent status {Status}: {ErrorMessage}", status, response.ErrorMessage);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to set softphone agent status {Status}", status);
        }
    }

    private async Task SetQueueStatusAsync(CCLQueueStatus status)
    {
        try
        {
            var response = await _callCenterLiteClient.SetQueueStatus(new SetCCLQueueStatusRequest { QueueStatus = status });
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError("Failed to set softphone queue status {Status}: {ErrorMessage}", status, response.ErrorMessage);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to set softphone queue status {Status}", status);
        }
    }
}
