/*
 * Drives calls, transfers, presence and contacts for an agent through an ICc4AllExtendedService
 * client, on top of the Cc4AllCallService base, whose fields hold the current call, the login data
 * and the presence subscription. StartAsync comes first: it needs a deployment key and subscribes
 * to call and presence events. AuthenticateAsync then stores the login data, and InitializeAsync
 * uses that data, loads the endpoints and sets presence to Available. DestroyAsync unsubscribes
 * and stops the client. Call operations act on the base's current call and return early when there
 * is none.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All.Client;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.Common.Events;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Models;
using Jalvorix.Utils.Core.Extensions;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class Cc4AllExtendedCallService : Cc4AllCallService
{
    private readonly ICc4AllExtendedService _cc4AllService;
    private readonly ISignalRClient _signalRClientCc4AllExt;
    /// <summary>
    /// Filled by InitializeAsync. MakeOutboundCallAsync uses only the first entry, and First throws
    /// if the list is still empty.
    /// </summary>
    private List<IExtendedEndpointData> _endpoints = new();
    /// <summary>
    /// Holds the transfer target. WarmTransferStartAsync and ColdTransferAsync set it; HangupAsync,
    /// WarmTransferCancelAsync and EjectFromMeetingAsync clear it.
    /// </summary>
    private string _currentTransferNumber = "";

    public override string CallServiceType => CCType.Cc4All_Extended.ToString();

    public Cc4AllExtendedCallService(
        ICc4AllExtendedService cc4AllService,
        ITimeProvider timeProvider,
        IEventAggregator eventAggregator,
        IApplicationInfoProvider infoProvider,
        ILocationIncidentWindowStateProvider locationIncidentWindowStateProvider,
        ILogger<Cc4AllExtendedCallService> logger,
        ISignalRClient signalRClientCc4AllExt)
        : base(null, timeProvider, eventAggregator, logger, infoProvider, locationIncidentWindowStateProvider)
    {
        _cc4AllService = cc4AllService;
        _signalRClientCc4AllExt = signalRClientCc4AllExt;
    }

    public override async Task<bool> StartAsync(CallCenterSettings settings)
    {
        _logger.LogInformation("Starting CC4All extended call service...");

        // Without a key, nothing is started or subscribed and false is returned.
        if (settings.Cc4AllExtendedDeploymentKey == null)
        {
            _logger.LogError("CC4All extended deployment key is not setting up");
            return false;
        }

        var res = await _cc4AllService.StartAsync(settings.Cc4AllExtendedDeploymentKey);

        // The subscriptions are made whatever result the client start gave, and that result is
        // passed back to the caller.
        SubscribeToCallEvents();
        SubscribeToPresenceEvents();

        _logger.LogInformation("CC4All extended call service started");

        return res;
    }

    public override async Task<bool> AuthenticateAsync(string accessToken, string azureUserId)
    {
        var loginData = await _cc4AllService.AuthenticateAsync(accessToken);
        if (loginData == null)
        {
            return false;
        }

        // InitializeAsync and GetWaitingMediaByAgentAsync read this stored login data, so
        // authentication has to succeed before they run.
        _loginData = loginData;
        _appInfoProvider.AgentSip = loginData.Sip ?? "";
        // These global Serilog properties attach the agent's SIP, name and user name to later log
        // events.
        Serilog.Context.GlobalLogContext.PushProperty("AgentSip", _loginData.Sip);
        Serilog.Context.GlobalLogContext.PushProperty("AgentName", _loginData.FullName);
        Serilog.Context.GlobalLogContext.PushProperty("AgentUserName", _loginData.Username);
        _logger.LogInformation("CC4All extended authentication success for {AgentUserName} ({UserId})", loginData.Username, loginData.UserId);
        return true;
    }

    public override async Task InitializeAsync()
    {
        // The SIP is lower-cased, and a missing SIP is sent as an empty string.
        await _cc4AllService.InitializeAsync(_loginData.Jwt, _loginData.UserId, _loginData.Sip?.ToLower() ?? "");

        // Get all endpoints for Deploy to User API
        var endpoints = await _cc4AllService.GetEndpointsAsync();
        _endpoints = endpoints.ToList();

        // Set initial presence as available
        await ChangePresenceAsync(Presence.Available, "Available");
    }

    public override async Task<HangUpResult> HangupAsync()
    {
        // With no current call, hangup counts as done without contacting the client.
        if (_currentCall == null)
        {
            return HangUpResult.ActionDone;
        }

        var res = await _cc4AllService.HangupAsync(_currentCall.QueueId, _currentCall.SessionId, _currentCall.ScenarioId);
        // The transfer target is cleared whatever the hangup result.
        _currentTransferNumber = "";

        if (res == HangUpResult.HangupSipNoCallFound || res == HangUpResult.NoContributor) // May fail in CC4all due to other exceptions or timeouts, so still end the call
        {
            _eventAggregator.GetEvent<CallTerminated>().Publish(new CallInfo
            {
                SessionId = _currentCall.SessionId,
                MessageDate = _timeProvider.Now.LocalDateTime
            });
        }
        return res;
    }

    public override async Task SendDtmfAsync(string dtmf)
    {
        if (_currentCall == null)
        {
            return;
        }

        await _cc4AllService.SendDtmfAsync(_currentCall.ScenarioId, dtmf);
    }

    public override async Task<bool> MakeOutboundCallAsync(string phoneNumber)
    {
        // use the first configured endpoint for outbound calls
        var endpoint = _endpoints.First();

        // An endpoint without an ObjectId cannot place the call; it is logged with its display
        // value, SIP URI and id, and false is returned.
        if (endpoint.ObjectId != null)
        {
            return await _cc4AllService.OutboundCallAsync(endpoint.ObjectId, endpoint.QueueRef, phoneNumber);
        }

        _logger.LogWarning($"Unable to do outbound call with Endpoint {endpoint.DisplayValue}, EndpointSipUri={endpoint.EndpointSipUri}, Id={endpoint.EndpointId}");

        return false;
    }

    public override async Task<bool> WarmTransferStartAsync(string phoneNumber)
    {
        if (_currentCall == null)
        {
            return false;
        }

        // Stored so the later cancel, switch and finalize calls can send this number, since they
        // take no number of their own.
        _currentTransferNumber = phoneNumber;

        return await _cc4AllService.WarmTransferStartAsync(_currentCall.ScenarioId, _currentCall.SessionId, _currentCall.QueueId, phoneNumber);
    }

    public override async Task<bool> WarmTransferCancelAsync(string phoneNumber)
    {
        if (_currentCall == null)
        {
            _currentTransferNumber = "";
            return false;
        }

        // The phoneNumber parameter is not used; the number stored when the transfer started is
        // the one cancelled.
        var result = await _cc4AllService.WarmTransferCancelAsync(_currentCall.ScenarioId, _currentCall.SessionId, _currentCall.QueueId, _currentTransferNumber);
        _currentTransferNumber = ""; // Reset the current transfer number after cancel
        return result;
    }

    public override async Task<bool> SwitchToCallerDuringWarmTransferAsync()
    {
        if (_currentCall == null)
        {
            return false;
        }

        var res = await _cc4AllService.SwitchToCallerDuringWarmTransferAsync(_currentCall.ScenarioId, _currentCall.SessionId, _currentCall.QueueId, _currentTransferNumber);

        return res;
    }

    public override async Task<bool> SwitchToAgentDuringWarmTransferAsync()
    {
        if (_currentCall == null)
        {
            return false;
        }

        var res = await _cc4AllService.SwitchToAgentDuringWarmTransferAsync(_currentCall.ScenarioId, _currentCall.SessionId, _currentCall.QueueId, _currentTransferNumber);

        return res;
    }

    public override async Task<bool> HoldCallAsync()
    {
        // With no current call, hold reports success, whereas the transfer methods report false.
        if (_currentCall == null)
        {
            return true;
        }

        var res = await _cc4AllService.HoldCallAsync(_currentCall.ScenarioId, _currentCall.QueueId);

        return res;
    }

    public override async Task<bool> ResumeCallAsync()
    {
        // As with hold, having no call counts as success.
        if (_currentCall == null)
        {
            return true;
        }

        var res = await _cc4AllService.ResumeCallAsync(_currentCall.ScenarioId, _currentCall.QueueId);

        return res;
    }

    public override async Task<string?> ColdTransferAsync(string phoneNumber)
    {
        if (_currentCall == null)
        {
            return null;
        }

        _currentTransferNumber = phoneNumber;

        // Cold transfer is always finalized now
        var initiated = await _cc4AllService.ColdTransferAsync(_currentCall.ScenarioId, _currentCall.SessionId, _currentCall.QueueId, _currentTransferNumber);
        // The scenario id and the start result are published before returning, whether or not the
        // start succeeded.
        _eventAggregator.GetEvent<ColdTransferInitiateResult>().Publish((_currentCall.ScenarioId, initiated));

        // Return ConversationKey even it is empty - empty string tells the caller we are waiting agent to complete cold transfer
        // We have to return some NOT NULL value otherwise it is handled as error in the CallPopupViewModel
        return _currentCall.ConversationKey;
    }

    public override async Task<bool> EjectFromMeetingAsync(string ejectSourceUri)
    {
        // This is cleared before the null check, so the transfer target is dropped even when there
        // is no call.
        _currentTransferNumber = "";

        if (_currentCall == null)
        {
            return false;
        }

        var result = await _cc4AllService.EjectFromMeetingAsync(_currentCall.ScenarioId, _currentCall.AgentId); // Use AgentId as EjectSourceUri

        return result;
    }

    public override async Task<bool> WarmTransferFinalizeAsync()
    {
        // With no call, finalizing reports success.
        if (_currentCall == null)
        {
            return true;
        }

        var finalized = await _cc4AllService.WarmTransferFinalizeAsync(_currentCall.ScenarioId, _currentCall.SessionId, _currentCall.QueueId, _currentTransferNumber);
        // The agent is ejected from the meeting only after a successful finalize, and the eject
        // result becomes the return value: finalize true with eject false gives false.
        if (finalized)
        {
            finalized = await _cc4AllService.EjectFromMeetingAsync(_currentCall.ScenarioId, _currentCall.AgentId); // Use AgentId as EjectSourceUri
        }

        return finalized;
    }

    public override async Task<bool> GetContactsAsync(int start = 0, int size = 100, string keyword = "", string sortColumn = "Agent")
    {
        // QueueId is null when there is no current call. A null or empty result list returns false
        // and publishes nothing.
        var contactsResponse = await _cc4AllService.GetContactsAsync(CurrentCall?.QueueId, start, size, keyword);
        if (contactsResponse.ResultList.IsNullOrEmpty())
        {
            return false;
        }

        PrepareAndPublishContacts(contactsResponse.ResultList);

        return true;
    }

    public override async Task<bool> GetAllContactsAsync(string keyword = "", string sortColumn = "Agent")
    {
        var contacts = await _cc4AllService.GetAllContactsAsync(CurrentCall?.QueueId, keyword);
        // An empty or null list returns false and publishes nothing.
        if (contacts.IsNullOrEmpty())
        {
            return false;
        }

        PrepareAndPublishContacts(contacts);

        return true;
    }

    public override async Task<bool> ChangePresenceAsync(Presence presence, string notes)
    {
        return await _cc4AllService.ChangePresenceAsync(presence, notes);
    }

    public override async Task GetCurrentPresenceAsync()
    {
        var response = await _cc4AllService.GetCurrentPresenceAsync();
        // A null response publishes nothing.
        if (response != null)
        {
            _eventAggregator.GetEvent<CurrentPresenceLoaded>().Publish(response);
        }
    }

    public override Task<bool> IsEventsListenerReadyAsync()
    {
        // Readiness is simply the SignalR client's connection flag at this moment, wrapped in a
        // completed task.
        return Task.FromResult(_signalRClientCc4AllExt.IsConnected);
    }

    public override async Task<List<IWaitingCallItem>> GetWaitingMediaByAgentAsync()
    {
        // Before authentication there is no user id, so an empty list is returned.
        if (_loginData != null)
        {
            var response = await _cc4AllService.GetWaitingMediaByAgentAsync(_loginData.UserId);
            return response;
        }
        return [];
    }

    protected override async Task GetAdditionalCallInfo(string sessionId)
    {
        var callVariablesResponse = await _cc4AllService.GetCallVariablesAsync(sessionId);
        if (callVariablesResponse == null)
        {
            return;
        }

        _logger.LogDebug("Call variables: {@CallVariables}", callVariablesResponse);

        // Only a call already in CallsAccepted under this session id gets the station id;
        // otherwise the variables are just logged.
        if (CallsAccepted.TryGetValue(sessionId, out var call))
        {
            call.StationId = callVariablesResponse.StationId;
        }
    }

    private void SubscribeToPresenceEvents()
    {
        // The subscription token is kept in the base field so that UnsubscribeFromPresenceEvents
        // can remove this handler.
        _changePresenceEvent = _eventAggregator.GetEvent<ChangePresenceEvent>()
            .Subscribe(async args =>
            {
                // The async lambda runs as an Action, so the publisher does not await it;
                // exceptions are caught here because nothing outside can catch them.
                try
                {
                    await _cc4AllService.ChangePresenceAsync(args.Presence, args.Notes ?? "");
                }
                catch (Exception exception)
                {
                    _logger.LogError(exception, "Change presence failed.");
                }
            });
    }

    private void UnsubscribeFromPresenceEvents()
    {
        _eventAggregator.GetEvent<ChangePresenceEvent>().Unsubscribe(_changePresenceEvent);
    }

    public override async Task DestroyAsync()
    {
        // Both subscriptions are removed first, so events stop reaching this service before the
        // client is stopped.
        UnsubscribeFromCallEvents();
        UnsubscribeFromPresenceEvents();
        await _cc4AllService.StopAsync();
    }

    private void PrepareAndPublishContacts(List<ICC4AllExtendedContact> contacts)
    {
        // Name and DisplayName both take the contact's display name, and the user principal name
        // becomes the presence id.
        var contactsCc4All = contacts.Select(c => new Cc4AllContact
        {
            Name = c.DisplayName,
            DisplayName = c.DisplayName,
            ContactType = c.ContactType,
            PresenceDto = new PresenceDto
            {
                Id = c.UserPrincipalName
            }
        }).ToList();

        // Count is the length of the mapped list, so three contacts give a Count of 3.
        _eventAggregator.GetEvent<ContactsLoaded>().Publish(new ContactData
        {
            ResultList = contactsCc4All,
            Count = contactsCc4All.Count
        });
    }
}
