/*
 * Wraps a call-center REST API for a single agent: presence, queues, endpoints, contacts, outbound
 * calls, transfer phases, hold and resume, hang-up, tones, call variables, history and waiting
 * media. Each public method builds a request with the inherited BuildRequest and executes it on
 * the shared RestClient. It passes the response to LogUnsuccessfull, then reduces it to a bool, an
 * object, null or an empty default. All of this runs inside DoWithLoggingAsync, tagged with the
 * method name. UserId, TenantId and AzureTenantId are settable state that request bodies read when
 * they are built, so callers must set them before calling. Setting TenantId also rewrites a
 * __tenant default header on the shared client.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RestSharp;
using System.Collections.Generic;
using System.Linq;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Models.Settings;
using Presence = Jalvorix.IxroNor.Agent.Utils.Enums.Presence;

namespace Jalvorix.IxroNor.CC4All.Client.Implementation;

public class Cc4AllExtendedClient : BaseCc4AllExtendedClient, ICc4AllExtendedClient
{
    /// <summary>
    /// Backing value for TenantId, kept apart because the setter also changes the client's default
    /// headers.
    /// </summary>
    private string _tenantId;

    public string SipAddress { get; set; }
    /// <summary>
    /// Sent as AgentRef, AgentId or QueueAgentId, or as the raw body, depending on the endpoint; it
    /// is read each time a request is built.
    /// </summary>
    public string UserId { get; set; }
    /// <summary>
    /// Copied into the outbound call, transfer, hold, resume and hang-up bodies.
    /// </summary>
    public string AzureTenantId { get; set; }

    public string TenantId
    {
        get => _tenantId;
        // Removes any existing __tenant default before adding the new one, so repeated assignments
        // replace the header instead of adding another. A null value is sent as an empty header.
        // Because the header lives on the RestClient, it applies to every later request sent
        // through that client.
        set
        {
            _tenantId = value;
            var tenantParamater = _client.DefaultParameters.TryFind("__tenant");
            if(tenantParamater != null)
            {
                _client.DefaultParameters.RemoveParameter("__tenant", tenantParamater.Type);
            }
            _client.AddDefaultHeader("__tenant", _tenantId ?? string.Empty); 
        }
    }

    public Cc4AllExtendedClient(RestClient client, IOptions<Cc4AllSettings> settings, ILogger<Cc4AllExtendedClient> logger, ICc4AllExtendedTokenProvider tokenProvider) : base(client, settings, logger, tokenProvider)
    {

    }   

    /// <summary>
    /// Sends the enum member's name via ToString as Status, with the caller's note and a fixed
    /// reason text; the result reflects only HTTP success and ignores any body.
    /// </summary>
    public async Task<bool> ChangePresenceAsync(Presence presence, string note)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest("/presence/change-presence", Method.Post, new
            {
                AgentRef = UserId,
                Status = presence.ToString(),
                Note = note,
                RequestReason = "Jalvorix IxroNor Agent"
            });

            var response = await _client.ExecuteAsync(request);

            LogUnsuccessfull(response, nameof(ChangePresenceAsync));

            var result = response.IsSuccessful;

            return result;
        }, nameof(ChangePresenceAsync));
    }

    /// <summary>
    /// Unlike most methods here, IsSuccessful is not checked; the deserialized Data is returned as
    /// is and can be null, so callers must handle that.
    /// </summary>
    public async Task<ExtendedPresenceData> GetCurrentPresenceAsync()
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest("/presence/get-current-presence", Method.Post, new
            {
                AgentRef = UserId
            });

            var response = await _client.ExecuteAsync<ExtendedPresenceData>(request);

            LogUnsuccessfull(response, nameof(GetCurrentPresenceAsync));

            var result = response.Data;

            return result;
        }, nameof(GetCurrentPresenceAsync));
    }

    public async Task<List<QueueExtended>> GetQueuesAsync()
    {
        return await DoWithLoggingAsync(async () =>
        {
            // No method or body is passed, so BuildRequest's defaults apply; a null body becomes
            // an empty list, so this lambda never returns null.
            var request = await BuildRequest("/call-center/get-queues");
            var response = await _client.ExecuteAsync<List<QueueExtended>>(request);

            LogUnsuccessfull(response, nameof(GetQueuesAsync));

            var result = response.Data ?? [];

            return result;
        }, nameof(GetQueuesAsync));
    }

    public async Task<IExtendedEndpointData[]> GetEndpointsAsync()
    {
        var result = await DoWithLoggingAsync(async () =>
        {
            // UserId itself is the request body rather than a property of an object; a failed call
            // or null data gives an empty array.
            var request = await BuildRequest("agent-queues/get-endpoint-list-for-agent", Method.Post, UserId);
            var response = await _client.ExecuteAsync<List<EndpointDataExtended>>(request);

            LogUnsuccessfull(response, nameof(GetEndpointsAsync));

            var result = response.Data?.ToArray() ?? [];

            return result;
        }, nameof(GetEndpointsAsync));

        return result;
    }

    public async Task<ContactsPageResponse> GetContactsAsync(string queueId, int start = 0, int size = 100, string keyword = "")
    {
        return await DoWithLoggingAsync(async () =>
        {
            // Only keyword, start and size go into the body; start and size are passed through
            // unchanged.
            var request = await BuildRequest("/user/get-contacts", Method.Post, parameters: new
            {
                Keyword = keyword,
                Start = start,
                Size = size
            });
            var response = await _client.ExecuteAsync<ContactsPageResponseV1>(request);

            LogUnsuccessfull(response, nameof(GetContactsAsync));

            // A null or failed response yields a fresh empty page object instead of null.
            if (response == null || !response.IsSuccessful)
            {
                return new ContactsPageResponse();
            }
            else
            {
                // Maps the V1 payload onto the interface-typed page; Cast throws
                // InvalidCastException if an item does not implement ICC4AllExtendedContact.
                var result = new ContactsPageResponse
                {
                    Count = response.Data.Count,
                    ResultList = response.Data.ResultList.Cast<ICC4AllExtendedContact>().ToList()
                };

                return result;
            }
        }, nameof(GetContactsAsync));
    }

    public async Task<bool> OutboundCallAsync(string endpointId, string queueId, string toUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            // endpointId is sent as ApplicationInstanceId and toUri as Target, with both tenant
            // ids; the result reflects only HTTP success.
            var request = await BuildRequest("/call-center/outgoing-call", Method.Post, new OutboundCallExtendedRequest
            {
                AgentId = UserId,
                Target = toUri,
                AzureTenantId = AzureTenantId,
                ApplicationInstanceId = endpointId,
                QueueId = queueId,
                TenantId = TenantId
            });

            var response = await _client.ExecuteAsync(request);

            LogUnsuccessfull(response, nameof(OutboundCallAsync));

            var result = response.IsSuccessful;

            return result;
        }, nameof(OutboundCallAsync));
    }

    /// <summary>
    /// The six transfer methods differ only in the path handed to TransferRequest, and each wraps
    /// that call in its own DoWithLoggingAsync.
    /// </summary>
    public async Task<bool> ColdTransferAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest("/call-center/cold-transfer", scenarioId, sessionId, queueId, targetUri);

        }, nameof(ColdTransferAsync));
    }

    public async Task<bool> WarmTransferStartAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest("/call-center/warm-transfer-start", scenarioId, sessionId, queueId, targetUri);
        }, nameof(WarmTransferStartAsync));
    }

    public async Task<bool> WarmTransferCancelAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest("/call-center/warm-transfer-cancel", scenarioId, sessionId, queueId, targetUri);

        }, nameof(WarmTransferCancelAsync));
    }

    public async Task<bool> WarmTransferFinalizeAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest("/call-center/warm-transfer-finalize", scenarioId, sessionId, queueId, targetUri);

        }, nameof(WarmTransferFinalizeAsync));
    }

    public async Task<bool> SwitchToCallerDuringWarmTransferAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest("/call-center/warm-transfer-consult-caller", scenarioId, sessionId, queueId, targetUri);

        }, nameof(SwitchToCallerDuringWarmTransferAsync));
    }

    public async Task<bool> SwitchToAgentDuringWarmTransferAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest("/call-center/warm-transfer-consult-agent", scenarioId, sessionId, queueId, targetUri);

        }, nameof(SwitchToAgentDuringWarmTransferAsync));
    }
    
    /// <summary>
    /// Shared body for every transfer phase: sessionId goes out as CallId and targetUri as
    /// TransferTarget. This method has no logging wrapper of its own, so it relies on the public
    /// caller for that.
    /// </summary>
    private async Task<bool> TransferRequest(string uri, string scenarioId, string sessionId, string queueId, string targetUri)
    {
        var request = await BuildRequest(uri, Method.Post, new CallControlExtendedRequest
        {
            ScenarioId = scenarioId,
            CallId = sessionId,
            TenantId = TenantId,
            AgentRef = UserId,
            QueueId = queueId,
            AzureTenantId = AzureTenantId,
            TransferTarget = targetUri
        });

        var response = await _client.ExecuteAsync<TransferResponse>(request);

        LogUnsuccessfull(response, nameof(TransferRequest));

        // Both an HTTP success and TransferStarted == true are required. For example, a 200
        // response whose body has TransferStarted false, or has no body, returns false.
        var result = response.IsSuccessful && response.Data?.TransferStarted == true;

        return result;
    }

    public async Task<bool> HoldCallAsync(string scenarioId, string queueId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            // Hold and resume send the same request shape without CallId or TransferTarget, and
            // succeed on HTTP success alone.
            var request = await BuildRequest("/call-center/put-call-on-hold", Method.Post, new CallControlExtendedRequest
            {
                ScenarioId = scenarioId,
                QueueId = queueId,
                TenantId = TenantId,
                AzureTenantId = AzureTenantId,
                AgentRef = UserId
            });

            var response = await _client.ExecuteAsync(request);

            LogUnsuccessfull(response, nameof(HoldCallAsync));

            var result = response.IsSuccessful;

            return result;
        }, nameof(HoldCallAsync));
    }
    public async Task<bool> ResumeCallAsync(string scenarioId, string queueId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest("/call-center/resume-call", Method.Post, new CallControlExtendedRequest
            {
                ScenarioId = scenarioId,
                QueueId = queueId,
                TenantId = TenantId,
                AzureTenantId = AzureTenantId,
                AgentRef = UserId
            });

            var response = await _client.ExecuteAsync(request);

            LogUnsuccessfull(response, nameof(ResumeCallAsync));

            var result = response.IsSuccessful;

            return result;
        }, nameof(ResumeCallAsync));
    }

    public async Task<CC4All.Models.Enums.HangUpResult> CloseCallAsync(string scenarioId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            // Confirms the agent's current call first, so a hang-up is only sent for the call
            // actually in progress.
            var currentCall = await GetCurrentCallAsync();
            if(currentCall == null || currentCall.Id != scenarioId)
            {
                _logger.LogError("Current call not found for user. It seems it was already terminated. Hang up unavailable.");
                // No current call gives NoCallToHangUp; a different id gives WrongCallToHangUp,
                // e.g. scenarioId "a" while the current call's Id is "b". Both cases log the same
                // error.
                return currentCall == null ? CC4All.Models.Enums.HangUpResult.NoCallToHangUp : CC4All.Models.Enums.HangUpResult.WrongCallToHangUp;
            }


            // This body carries only scenario and tenant ids, with no AgentRef or QueueId, unlike
            // hold and resume.
            var request = await BuildRequest("/call-center/hang-up-call", Method.Post, new CallControlExtendedRequest
            {
                ScenarioId = scenarioId,
                AzureTenantId = AzureTenantId,
                TenantId = TenantId
            });

            var response = await _client.ExecuteAsync(request);

            LogUnsuccessfull(response, nameof(CloseCallAsync));

            var result = response.IsSuccessful ? CC4All.Models.Enums.HangUpResult.Success : CC4All.Models.Enums.HangUpResult.Failure;

            return result;
        }, nameof(CloseCallAsync));
    }

    public async Task<CurrrentCallModel> GetCurrentCallAsync()
    {
        return await DoWithLoggingAsync(async () =>
        {
            // The only request here built with version "v2"; a failure returns null, which
            // CloseCallAsync treats as no call to hang up.
            var request = await BuildRequest("/me/call", version: "v2");
            var response = await _client.ExecuteAsync<CurrrentCallModel>(request);

            LogUnsuccessfull(response, nameof(GetCurrentCallAsync));

            var result = response.IsSuccessful ? response.Data : null;

            return result;
        }, nameof(GetCurrentCallAsync));
    }

    public async Task<bool> EjectFromMeetingAsync(string scenarioId, string participantId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            // The shorthand TenantId member produces a body property named TenantId.
            var request = await BuildRequest("/call-center/eject-from-meeting", Method.Post, new
            {
                ScenarioId = scenarioId,
                ParticipantId = participantId,
                TenantId
            });

            var response = await _client.ExecuteAsync(request);

            LogUnsuccessfull(response, nameof(EjectFromMeetingAsync));

            var result = response.IsSuccessful;

            return result;
        }, nameof(EjectFromMeetingAsync));
    }

    public async Task<bool> SendDtmfAsync(string scenarioId, string tone)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest("/call-center/send-tone", Method.Post, new
            {
                ScenarioId = scenarioId,
                TenantId,
                Tone = tone
            });

            var response = await _client.ExecuteAsync(request);

            LogUnsuccessfull(response, nameof(SendDtmfAsync));

            var result = response.IsSuccessful;

            return result;
        }, nameof(SendDtmfAsync));
    }

    public async Task<CallSessionExtended> GetAgentCallSessionAsync()
    {
        return await DoWithLoggingAsync(async () =>
        {
            // The session is looked up by QueueAgentId set to UserId; a failed call returns null.
            var request = await BuildRequest("/call-center/get-agent-call-session", Method.Post, new
            {
                QueueAgentId = UserId,
            });

            var response = await _client.ExecuteAsync<CallSessionExtended>(request);

            LogUnsuccessfull(response, nameof(GetAgentCallSessionAsync));

            var result = response.IsSuccessful ? response.Data : null;

            return result;
        }, nameof(GetAgentCallSessionAsync));
    }

    public async Task<CallVariablesResponse> GetCallVariablesAsync(string sessionId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            // A GET request with sessionId as a query parameter instead of a body; a failure
            // returns null.
            var request = await BuildRequest("/call-center/get-variables", Method.Get, queryParameters: new Dictionary<string, string>() { { "sessionId", sessionId } });

            var response = await _client.ExecuteAsync<CallVariablesResponse>(request);

            LogUnsuccessfull(response, nameof(GetCallVariablesAsync));

            var result = !response.IsSuccessful ? null : response.Data;

            return result;
        }, nameof(GetCallVariablesAsync));
    }

    public async Task<CallHistoryResponse> GetCallHistoryAsync(int pageNumber, int pageSize)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var parameters = new CallHistoryRequestParams
            {
                PageNumber = pageNumber,
                PageSize = pageSize
            };

            var request = await BuildRequest("/reporting/calls/history", Method.Post, parameters);
            // Deserializes into the generic CallHistoryResponse<CallHistoryItem> and returns it
            // through the method's declared CallHistoryResponse type; page number and size are
            // sent unchanged.
            var response = await _client.ExecuteAsync<CallHistoryResponse<CallHistoryItem>>(request);

            LogUnsuccessfull(response, nameof(GetCallHistoryAsync));

            var result = !response.IsSuccessful ? null : response.Data;

            return result;
        }, nameof(GetCallHistoryAsync));
    }

    public async Task<List<IWaitingCallItem>> GetWaitingMediaByAgentAsync(string agentId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            // The agentId argument, not UserId, is posted as the raw body; a failure or null data
            // gives an empty list, and items are cast to IWaitingCallItem.
            var request = await BuildRequest("/call-center/get-waiting-media-by-agent", Method.Post, agentId);
            var response = await _client.ExecuteAsync<List<WaitingMediaByAgentItem>>(request);

            LogUnsuccessfull(response, nameof(GetWaitingMediaByAgentAsync));

            var result = !response.IsSuccessful || response.Data == null
                ? new List<IWaitingCallItem>()
                : response.Data.Cast<IWaitingCallItem>().ToList();

            return result;
        }, nameof(GetWaitingMediaByAgentAsync));
    }
}
