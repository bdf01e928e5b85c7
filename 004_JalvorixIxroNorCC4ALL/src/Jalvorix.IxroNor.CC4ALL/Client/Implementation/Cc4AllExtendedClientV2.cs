/*
 * Wraps the signed-in user's "v2" contact-centre REST endpoints (presence, queues, call endpoints,
 * calls, transfers, contacts, history and waiting items) behind the ICc4AllExtendedClient
 * interface. Each public method runs its work inside the inherited DoWithLoggingAsync, tagged with
 * its own name. Inside, it builds a request with BuildRequest and version "v2", executes it on the
 * shared RestClient and passes the response to LogUnsuccessfull. It then reduces the response to a
 * bool, a mapped object or an empty fallback. Setting TenantId rewrites a default "__tenant"
 * header on that shared client, so it affects every request made after the assignment.
 * CloseCallAsync checks the current call through GetCurrentCallAsync first, and the transfer
 * operations share TransferRequest.
 */
using Microsoft.Extensions.Options;
using RestSharp;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Models.Settings;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.CC4All.Client.Implementation;

public class Cc4AllExtendedClientV2 : BaseCc4AllExtendedClient, ICc4AllExtendedClient
{
    /// <summary>
    /// Backing field for TenantId. EjectFromMeetingAsync also reads it and sends it in its request
    /// body.
    /// </summary>
    private string _tenantId;
    public string SipAddress { get; set; }
    public string UserId { get; set; }
    public string AzureTenantId { get; set; }
    public string TenantId
    {
        get => _tenantId;
        set
        {
            _tenantId = value;
            // Set default tenant header
            var tParam = _client.DefaultParameters.TryFind("__tenant");
            if (tParam != null)
            {
                _client.DefaultParameters.RemoveParameter("__tenant", tParam.Type);
            }
            // A null tenant becomes an empty string, so the "__tenant" header is still added, with
            // an empty value.
            _client.AddDefaultHeader("__tenant", _tenantId ?? string.Empty);
        }
    }

    public Cc4AllExtendedClientV2(RestClient client, IOptions<Cc4AllSettings> settings, ILogger<Cc4AllExtendedClientV2> logger, ICc4AllExtendedTokenProvider tokenProvider)
        : base(client, settings, logger, tokenProvider)
    {
    }

    /// <summary>
    /// The request body takes userId from the token provider's login data through a
    /// null-conditional, so it is null when no login data exists. The presence goes as the enum
    /// member's name. Only HTTP success is reported; the response body is ignored.
    /// </summary>
    public async Task<bool> ChangePresenceAsync(Presence presence, string note)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest($"/me/presence",
                Method.Post,
                new { userId = _tokenProvider.LoginData?.UserId, presence = presence.ToString(), note = note, channelType = "Jalvorix IxroNor Agent" }, version: "v2");
            var response = await _client.ExecuteAsync(request);
            LogUnsuccessfull(response);
            return response.IsSuccessful;
        }, nameof(ChangePresenceAsync));
    }

    /// <summary>
    /// Returns the deserialized body as is, so callers must handle null when nothing was
    /// deserialized.
    /// </summary>
    public async Task<ExtendedPresenceData> GetCurrentPresenceAsync()
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest($"/me/presence", Method.Get, version: "v2");
            var response = await _client.ExecuteAsync<ExtendedPresenceData>(request);
            LogUnsuccessfull(response);
            return response.Data;
        }, nameof(GetCurrentPresenceAsync));
    }

    /// <summary>
    /// Copies the six fields of each QueueExtendedV2 into a QueueExtended. A null body yields an
    /// empty list rather than null.
    /// </summary>
    public async Task<List<QueueExtended>> GetQueuesAsync()
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest($"/me/voice/queues", Method.Get, version: "v2");
            var response = await _client.ExecuteAsync<List<QueueExtendedV2>>(request);
            LogUnsuccessfull(response);
            var data = response.Data;
            return data?.Select(q => new QueueExtended
            {
                QueueRef = q.QueueRef,
                QueueName = q.QueueName,
                CanJoin = q.CanJoin,
                IsAttached = q.IsAttached,
                IsOperator = q.IsOperator,
                IsSupervisor = q.IsSupervisor
            }).ToList() ?? new List<QueueExtended>();
        }, nameof(GetQueuesAsync));
    }

    /// <summary>
    /// The EndpointDataV2 array is returned as IExtendedEndpointData[] through array covariance.
    /// Writing an element of another implementing type into the returned array would throw
    /// ArrayTypeMismatchException. A null body becomes an empty array.
    /// </summary>
    public async Task<IExtendedEndpointData[]> GetEndpointsAsync()
    {
        var data = await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest($"/me/call/endpoints", Method.Get, version: "v2");
            var response = await _client.ExecuteAsync<Models.Extended.V2.EndpointDataV2[]>(request);
            LogUnsuccessfull(response);
            return response.Data ?? Array.Empty<Models.Extended.V2.EndpointDataV2>();
        }, nameof(GetEndpointsAsync));
        return data;
    }

    /// <summary>
    /// endpointId is sent as ApplicationInstanceId and toUri as Target. The result is the HTTP
    /// success flag only.
    /// </summary>
    public async Task<bool> OutboundCallAsync(string endpointId, string queueId, string toUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest("/me/call/outbound", Method.Post,
                new OutboundCallExtendedRequest { Target = toUri, ApplicationInstanceId = endpointId, QueueId = queueId }, version: "v2");
            var response = await _client.ExecuteAsync(request);
            LogUnsuccessfull(response);
            return response.IsSuccessful;
        }, nameof(OutboundCallAsync));
    }

    public async Task<ContactsPageResponse> GetContactsAsync(string queueId, int start = 0, int size = 25, string keyword = "")
    {
        return await DoWithLoggingAsync(async () =>
        {
            // start is passed unchanged as PageNumber, not converted to an item offset. keyword
            // becomes Filter, and QueueIds is always sent as an empty array.
            var pf = new Models.Extended.V2.PagingFilterWithQueueIds
            {
                PageNumber = start,
                PageSize = size,
                Filter = keyword,
                QueueIds = Array.Empty<string>()
            };

            var request = await BuildRequest($"/me/contacts/list", Method.Post, pf!, version: "v2");
            var response = await _client.ExecuteAsync<Models.Extended.V2.ContactsPageResponseV2>(request);
            LogUnsuccessfull(response);

            // A null or unsuccessful response returns an empty ContactsPageResponse instead of
            // throwing, so callers see a default count and list.
            if (response == null || !response.IsSuccessful)
            {
                return new ContactsPageResponse();
            }
            // Cast<ICC4AllExtendedContact> throws InvalidCastException if an item does not
            // implement that interface.
            var mapped = new ContactsPageResponse
            {
                Count = response.Data.TotalCount,
                ResultList = response.Data.Items.Cast<ICC4AllExtendedContact>().ToList()
            };
            return mapped;
        }, nameof(GetContactsAsync));
    }

    /// <summary>
    /// Posts targetUri as the body through TransferRequest. The result is true only if the service
    /// reports that the transfer started.
    /// </summary>
    public async Task<bool> ColdTransferAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest($"/me/call/coldtransferagent", targetUri);
        }, nameof(ColdTransferAsync));
    }

    public async Task<bool> WarmTransferStartAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest($"/me/call/warmtransfer/start", targetUri);
        }, nameof(WarmTransferStartAsync));
    }

    /// <summary>
    /// Cancel, finalize and the two consult switches post a null body through TransferRequest,
    /// because only the start and cold transfer calls carry a target.
    /// </summary>
    public async Task<bool> WarmTransferCancelAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest($"/me/call/warmtransfer/cancel", null);
        }, nameof(WarmTransferCancelAsync));
    }

    public async Task<bool> WarmTransferFinalizeAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest($"/me/call/warmtransfer/finalize", null);
        }, nameof(WarmTransferFinalizeAsync));
    }

    public async Task<bool> SwitchToCallerDuringWarmTransferAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest($"/me/call/warmtransfer/consultcaller", null);
        }, nameof(SwitchToCallerDuringWarmTransferAsync));
    }

    public async Task<bool> SwitchToAgentDuringWarmTransferAsync(string scenarioId, string sessionId, string queueId, string targetUri)
    {
        return await DoWithLoggingAsync(async () =>
        {
            return await TransferRequest($"/me/call/warmtransfer/consultagent", null);
        }, nameof(SwitchToAgentDuringWarmTransferAsync));
    }

    /// <summary>
    /// Hold and resume post no body and report only the HTTP success flag.
    /// </summary>
    public async Task<bool> HoldCallAsync(string scenarioId, string queueId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest("/me/call/pause", Method.Post, version: "v2");
            var response = await _client.ExecuteAsync(request);
            LogUnsuccessfull(response);
            return response.IsSuccessful;
        }, nameof(HoldCallAsync));
    }

    public async Task<bool> ResumeCallAsync(string scenarioId, string queueId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest("/me/call/resume", Method.Post, version: "v2");
            var response = await _client.ExecuteAsync(request);
            LogUnsuccessfull(response);
            return response.IsSuccessful;
        }, nameof(ResumeCallAsync));
    }

    /// <summary>
    /// The hang-up is sent only when the current call's CallId, as a string, equals scenarioId. For
    /// example, scenarioId "A" with current call "B" returns Terminated without a terminate
    /// request. No current call, including a failed lookup, returns NotFound.
    /// </summary>
    public async Task<HangUpResult> CloseCallAsync(string scenarioId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var call = await GetCurrentCallAsync();

            if (call == null || call.CallId.ToString() != scenarioId)
            {
                _logger.LogError("Current call not found for user. It seems it was already terminated. Hang up unavailable.");
                return call == null ? HangUpResult.NotFound : HangUpResult.Terminated;
            }

            var request = await BuildRequest("/me/call/terminate", Method.Post, version: "v2");
            var response = await _client.ExecuteAsync(request);
            LogUnsuccessfull(response);
            // Any non-success HTTP result maps to HangUpResult.Error.
            return response.IsSuccessful ? HangUpResult.Success : HangUpResult.Error;
        }, nameof(CloseCallAsync));
    }

    /// <summary>
    /// Posts to the supervisor monitoring-stop endpoint. The body carries the scenario, the
    /// participant and this client's TenantId.
    /// </summary>
    public async Task<bool> EjectFromMeetingAsync(string scenarioId, string participantId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest("/supervisors/voice/monitoring/stop",
                Method.Post,
                new EjectParticipantDto { ScenarioId = scenarioId, ParticipantId = participantId, TenantId = TenantId },
                version: "v2");
            var response = await _client.ExecuteAsync(request);
            LogUnsuccessfull(response);
            return response.IsSuccessful;
        }, nameof(EjectFromMeetingAsync));
    }

    public async Task<bool> SendDtmfAsync(string scenarioId, string tone)
    {
        return await DoWithLoggingAsync(async () =>
        {
            // The tone string is the whole body and is sent with the "application/json-patch+json"
            // content type.
            var request = await BuildRequest($"/me/call/tone", Method.Post, tone, version: "v2", contentType: "application/json-patch+json");
            var response = await _client.ExecuteAsync(request);
            LogUnsuccessfull(response);
            return response.IsSuccessful;
        }, nameof(SendDtmfAsync));
    }

    public async Task<CallVariablesResponse> GetCallVariablesAsync(string sessionId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            // Reads workflow variables for the user's call. The deserialized body, which may be
            // null, is returned directly.
            var request = await BuildRequest($"/me/call/workflowVariables", Method.Get, version: "v2");
            var response = await _client.ExecuteAsync<CallVariablesResponse>(request);
            LogUnsuccessfull(response);
            return response.Data;
        }, nameof(GetCallVariablesAsync));
    }

    public async Task<CallHistoryResponse> GetCallHistoryAsync(int pageNumber, int pageSize)
    {
        return await DoWithLoggingAsync(async () =>
        {
            // History is requested newest first through the fixed sort "EndTime desc". The page
            // number and size are passed unchanged.
            var pf = new Models.Extended.V2.InteractionHistoryFilter
            {
                PageNumber = pageNumber,
                PageSize = pageSize,
                SortBy = "EndTime desc"
            };
            var request = await BuildRequest($"/me/history/interactions", Method.Post, pf!, version: "v2");
            var response = await _client.ExecuteAsync<CallHistoryResponse<Models.Extended.V2.CallHistoryItemV2>>(request);
            LogUnsuccessfull(response);
            // An unsuccessful response gives an empty CallHistoryResponse<CallHistoryItemV2>
            // instead of whatever partial data came back.
            return response.IsSuccessful ? response.Data : new CallHistoryResponse<Models.Extended.V2.CallHistoryItemV2>();
        }, nameof(GetCallHistoryAsync));
    }

    public async Task<List<IWaitingCallItem>> GetWaitingMediaByAgentAsync(string agentId)
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest($"/me/interactions", Method.Get, version: "v2");
            var response = await _client.ExecuteAsync<InteractionResponse>(request);
            LogUnsuccessfull(response);
            // Takes only the Waiting collection of the interactions response and casts each item
            // to IWaitingCallItem. A null body yields an empty list.
            return response.Data?.Waiting.Cast<IWaitingCallItem>().ToList() ?? new List<IWaitingCallItem>();
        }, nameof(GetWaitingMediaByAgentAsync));
    }

    /// <summary>
    /// Returns null for any unsuccessful response as well as for a missing body. CloseCallAsync
    /// treats both as NotFound.
    /// </summary>
    private async Task<CurrrentCallModel?> GetCurrentCallAsync()
    {
        return await DoWithLoggingAsync(async () =>
        {
            var request = await BuildRequest("/me/call", Method.Get, version: "v2");
            var response = await _client.ExecuteAsync<CurrrentCallModel>(request);
            LogUnsuccessfull(response);
            return response.IsSuccessful ? response.Data : null;
        }, nameof(GetCurrentCallAsync));
    }

    /// <summary>
    /// Has no DoWithLoggingAsync of its own, because every caller already wraps it. It passes its
    /// own name to LogUnsuccessfull. The result is true only when the HTTP call succeeds and
    /// TransferStarted is true; for example, a 200 response with TransferStarted false, or with no
    /// body, gives false.
    /// </summary>
    private async Task<bool> TransferRequest(string uri, string targetUri)
    {
        var request = await BuildRequest(uri, Method.Post, targetUri, version: "v2", contentType: "application/json-patch+json");
        var response = await _client.ExecuteAsync<TransferResponse>(request);
        LogUnsuccessfull(response, nameof(TransferRequest));
        return response.IsSuccessful && (response.Data?.TransferStarted ?? false);
    }
}
