/*
 * Wraps one shared RestSharp client so the desktop agent can call the service's HTTP API, from
 * authorization through lot, incident, revenue-control, reservation, station, messaging and video
 * endpoints. Every call builds its request through BuildRequest, which resolves a relative
 * resource against the base address set by SetServiceUrl, adds query values and, when given, a
 * JSON body. The authorization and resume methods store the returned session id as a default
 * x-ss-id header on the shared client, so later requests carry it; calls made before that go
 * without it. Most methods log a non-success status through CheckResponse and return the
 * deserialized data or an empty default object. A few throw instead, and some pass back the raw
 * response or a success flag built from the status code.
 */
namespace Jalvorix.IxroNor.Agent.DataAccess.Implementation;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using Model;
using Model.Events;
using Model.Enums;
using Model.Rest;
using MultiVideoStream.Axxon;
using MultiVideoStream.WebRtc;
using RestSharp;
using Jalvorix.Utils.Core.Extensions;
using Jalvorix.Utils.Core.Reflection;

public partial class IxroNorClient : IIxroNorClient, ILocationClient, IRulesClient, ICallCenterClient, IIncidentClient, INotificationsClient, IRevenueControlClient, ICallCenterLiteClient, IOcraClient, ICustomerConfigClient, IVoiceBotClient, INoodoeClient, IMitteClient, IParkchirpClient, ISmsClient, IInexClient, IAxxonClient, IWebRtcClient, IVoicePlatformClient, IParkingBaseIntegrationClient
{
	/// <summary>
	/// Name of the default header that carries the session id. SetSessionHeader replaces it on the
	/// shared client, so every later request sends the most recent session.
	/// </summary>
	private const string SessionParameter = "x-ss-id";

    /// <summary>
    /// Path that SetServiceUrl puts on the base address. The trailing slash matters: relative
    /// resources resolve under it. With a base path of /api/, "Lot/List" becomes /api/Lot/List.
    /// Without the slash, the "api" segment would be replaced and the result would be /Lot/List.
    /// </summary>
    private const string Path = "api/";

    /// <summary>
    /// Injected client shared by every method. Default headers added here, including the session
    /// header, are changes to this instance, so every request it sends carries them.
    /// </summary>
    private readonly RestClient _client;

	/// <summary>
	/// Base used until SetServiceUrl is called. It has no api/ path, so any request sent before
	/// then resolves against the root of this address.
	/// </summary>
	private Uri _baseUri = new Uri("http://localhost:21093");
	/// <summary>
	/// Used by CheckResponse, ThrowIfFailed and the methods that log their own failures.
	/// </summary>
	private readonly ILogger<IxroNorClient> _logger;

	public IxroNorClient(RestClient client, ILogger<IxroNorClient> logger)
	{
		// The client is kept as given and its default headers are changed below. Anything else
		// that holds the same instance will see those changes.
		_client = client;

        // Added once per instance, so every request identifies the calling application with this
        // fixed value.
        _client.AddDefaultHeader("X-IxroNor-Client", "WpfDesktopAgent");

        _logger = logger;
	}

	/// <summary>
	/// Must run before the API calls if requests should go to the configured service rather than
	/// the default base.
	/// </summary>
	public void SetServiceUrl(Uri uri)
	{
		// UriBuilder keeps the scheme, host, port and query of the given URI but replaces its
		// whole path. A base with path /x therefore becomes /api/, and any path in the setting is
		// dropped.
		_baseUri = new UriBuilder(uri)
		{
			Path = Path
		}.Uri;
	}

	/// <summary>
	/// Exchanges tokens from an identity-library sign-in for a service session. The provider name
	/// becomes a path segment, so the request goes to auth/{providerName} under the base.
	/// </summary>
	public async Task<Result<AuthInfo>> AuthorizeAsync(AuthenticationResult authResult, string providerName)
    {
        // Posts the access token and the ID token under the property names azureAccessToken and
        // idToken.
        var request = BuildRequest($"/auth/{providerName}", Method.Post, new
        {
            azureAccessToken = authResult.AccessToken,
            idToken = authResult.IdToken
        });

        var response = await _client.ExecuteAsync<AuthInfo>(request).ConfigureAwait(false);

        // A body without a session id counts as failure even when other fields deserialized. On
        // failure the session header is not touched, so any earlier session stays on the client.
        if (response.Data is null || response.Data.SessionId is null)
        {
            // The error text comes from the client's error message first, then the exception
            // message, then a fixed text that names the provider.
            return Result<AuthInfo>.Error(response.ErrorMessage ?? response.ErrorException?.Message ?? $"Failed to authorize user at provider '{providerName}'.");
        }

        // Only after a valid session id arrives is the header swapped, so later calls use the new
        // session.
        SetSessionHeader(response.Data.SessionId);

        return Result<AuthInfo>.Ok(response.Data);
    }

	/// <summary>
	/// Sends a GET, the BuildRequest default, and ignores the response. The x-ss-id header stays on
	/// the client after this call.
	/// </summary>
	public async Task IxroNorLogout()
    {
        var request = BuildRequest("/auth/logout");
		await _client.ExecuteAsync(request);
    }

    /// <summary>
    /// Authorizes the agent using the same username and password used by the IxroNor web front end.
    /// The service creates the IxroNor GRM session and stores it in <c>x-ss-id</c>.
    /// </summary>
    /// <remarks>
    /// This does not call Azure, Microsoft.Identity.Client, or the Azure auth endpoint.
    /// </remarks>
    public async Task<Result<AuthInfo>> AuthorizeByCredentialsAsync(string username, string password)
    {
        // Posts the user name and password with rememberMe always true.
        var request = BuildRequest("/Authentication/Authenticate", Method.Post, new
        {
            username,
            password,
            rememberMe = true
        });

        // The body is read as AuthenticationResponse, not AuthInfo, and is mapped into an AuthInfo
        // below.
        var response = await _client.ExecuteAsync<AuthenticationResponse>(request).ConfigureAwait(false);

        // Fails when Success is false or missing, or when the session id is null, empty or
        // whitespace. A successful flag with a blank id is still a failure.
        if (response.Data?.Success != true || string.IsNullOrWhiteSpace(response.Data.SessionId))
        {
            // Unlike AuthorizeAsync, the server's own message comes first, then the exception
            // message, then the client error message, then a fixed text.
            return Result<AuthInfo>.Error(response.Data?.Message
                ?? response.ErrorException?.Message
                ?? response.ErrorMessage
                ?? "Failed to authorize user by IxroNor credentials.");
        }

        // The header is set only on success. After a failed attempt, the header from any previous
        // session is still sent.
        SetSessionHeader(response.Data.SessionId);

        // The e-mail address fills both DisplayName and UserName. GrmUserId becomes UserId.
        return Result<AuthInfo>.Ok(new AuthInfo
        {
            DisplayName = response.Data.Email,
            SessionId = response.Data.SessionId,
            UserId = response.Data.GrmUserId,
            UserName = response.Data.Email
        });
    }

    /// <summary>
    /// Restores an existing IxroNor session from the encrypted cache.
    /// </summary>
    public async Task<Result<AuthInfo>> ResumeSessionAsync(string sessionId)
    {
		// The cached id has to be on the client before the request below is sent, because the
		// authenticate call carries no credentials and the header is how the server knows which
		// session to check. If resumption fails, the header stays set to this rejected id.
		SetSessionHeader(sessionId);

        // The empty anonymous object is non-null, so BuildRequest still attaches a JSON body,
        // which serializes as {}.
        var request = BuildRequest("/Authentication/Authenticate", Method.Post, new { });

        var response = await _client.ExecuteAsync<AuthenticationResponse>(request).ConfigureAwait(false);
     
        // Uses the same rule as credential login: Success must be true and the returned session id
        // must not be blank.
        if (response.Data?.Success != true || string.IsNullOrWhiteSpace(response.Data?.SessionId))
        {
            // Error text is picked in the same order as in AuthorizeByCredentialsAsync, with a
            // fallback that reports the session as no longer valid.
            return Result<AuthInfo>.Error(response.Data?.Message
                ?? response.ErrorException?.Message
                ?? response.ErrorMessage
                ?? "IxroNor session is no longer valid.");
        }

        // The header is set again from the response because the server's reply decides the session
        // id used from now on, even if it differs from the cached one.
        SetSessionHeader(response.Data.SessionId);

        return Result<AuthInfo>.Ok(new AuthInfo
        {
            DisplayName = response.Data.Email,
            SessionId = response.Data.SessionId,
            UserId = response.Data.GrmUserId,
            UserName = response.Data.Email
        });
    }

    /// <summary>
    /// Posts to the credential-login logout endpoint and ignores the response. The session header
    /// is not removed here either.
    /// </summary>
    public async Task IxroNorByCredentialsLogout()
    {
        var request = BuildRequest("/Authentication/Logout", Method.Post);
        await _client.ExecuteAsync(request);
    }

    /// <summary>
    /// Replaces any existing x-ss-id default with the new value. Removing it first means the new
    /// session id takes the place of the old one and does not sit beside it.
    /// </summary>
    private void SetSessionHeader(string sessionId)
    {
        // Finds the stored entry by name so that it can be removed with its own parameter type.
        var existing = _client.DefaultParameters
            .FirstOrDefault(p => p.Name == SessionParameter);

        if (existing is not null)
        {
            // Removal needs the parameter type as well as the name. Passing the type of the found
            // entry makes sure the stored header is the one removed.
            _client.DefaultParameters.RemoveParameter(SessionParameter, existing.Type);
        }

        _client.AddDefaultHeader(SessionParameter, sessionId);
    }


    /// <summary>
    /// Returns true only when a test-connection body came back with Success true. A failed call
    /// gives null from GetTestConnectionResponse, which becomes false.
    /// </summary>
    public async Task<bool> IsServiceRunning()
    {
        var result = await GetTestConnectionResponse().ConfigureAwait(false);
        return result?.Success ?? false;
    }

    /// <summary>
    /// Probes the service and returns its test-connection body, or null when the call did not
    /// succeed.
    /// </summary>
    public async Task<TestConnectionResponse?> GetTestConnectionResponse()
    {
        var request = BuildRequest("/IsServiceRunning", Method.Get);
        var response = await _client.ExecuteAsync<TestConnectionResponse>(request).ConfigureAwait(false);

        this.CheckResponse(response);

        // In RestSharp, IsSuccessful requires both a success status and a completed request, so a
        // transport failure also yields null.
        return response.IsSuccessful ? response.Data : null;
    }

    /// <summary>
    /// Asks the service to start a password reset for the named user. The result reflects only the
    /// HTTP outcome. The response body is not read.
    /// </summary>
    public async Task<bool> RequestIxroNorSipPasswordResetAsync(string username)
    {
        var request = BuildRequest("/IxroNorSipProvisioning/Agent/RequestPasswordReset", Method.Post, new { username });
        var response = await _client.ExecuteAsync(request).ConfigureAwait(false);

        this.CheckResponse(response);

        // True only for a completed request with a success status. A failure is also written to
        // the log by CheckResponse above.
        return response.IsSuccessful;
    }

    /// <summary>
    /// Gets list of parking lots.
    /// </summary>
    public async Task<GetLotsResponse> GetLotsAsync()
    {
        // The default filter limits the list to entries whose IsActive field equals true.
        var requestData = new GetLotsRequest
        {
            Filter = CreateDefaultFilter()
        };

        // Posts the filter as the JSON body. Lanes and problems use the same list-by-filter
        // pattern.
        var request = BuildRequest("/Lot/List", Method.Post, requestData);
        var response = await _client.ExecuteAsync<GetLotsResponse>(request);

        this.CheckResponse(response);

        // When nothing deserialized, for example on a failed call, an empty response object is
        // returned. Callers get no null, and the failure is visible only in the log.
        return response.Data ?? new GetLotsResponse();
    }

	/// <summary>
	/// Gets list of lanes.
	/// </summary>
	public async Task<GetLanesResponse> GetLanesAsync()
	{
		// Uses the same active-only filter as GetLotsAsync, applied to lanes.
		var requestData = new GetLanesRequest
		{
			Filter = CreateDefaultFilter()
		};

		// Posts the filter and deserializes the lane list.
		var request = BuildRequest("/Lot/Lanes/List", Method.Post, requestData);
		var response = await _client.ExecuteAsync<GetLanesResponse>(request);

		this.CheckResponse(response);

		// On failure an empty response is returned, as for lots.
		return response.Data ?? new GetLanesResponse();
	}

    /// <summary>
    /// Gets iframes for lot with particular <paramref name="lotId"/>.
    /// </summary>
    /// <param name="lotId">Lot id.</param>
    /// <returns>Response with list of iframes.</returns>
    public async Task<GetLocationIFramesResponse> GetLocationIFramesAsync(long lotId)
    {
        // The lot id is written into the path. For lot 42 the resource is Lot/42/IFrameTabs under
        // the base.
        var request = BuildRequest($"/Lot/{lotId}/IFrameTabs", Method.Get);
        var response = await _client.ExecuteAsync<GetLocationIFramesResponse>(request);

        this.CheckResponse(response);

        // An empty response object is returned when nothing deserialized.
        return response.Data ?? new GetLocationIFramesResponse();
    }

    /// <summary>
    /// Gets contacts list for particular <paramref name="lotId"/>.
    /// </summary>
    /// <param name="lotId">Lot id.</param>
    /// <returns>Response with list of contacts.</returns>
    public async Task<LocationContactsResponse> GetLocationContactsAsync(long lotId)
    {
        // The lot id goes into the path, and the result is read with a GET.
        var request = BuildRequest($"/Lot/{lotId}/Contacts", Method.Get);
        var response = await _client.ExecuteAsync<LocationContactsResponse>(request);

        this.CheckResponse(response);

        // On failure the caller receives an empty contacts response, not null.
        return response.Data ?? new LocationContactsResponse();
    }

    /// <summary>
    /// Gets rates for particular <paramref name="lotId"/>.
    /// </summary>
    /// <param name="lotId">Lot id.</param>
    /// <returns>Response with rates.</returns>
    public async Task<LocationRatesResponse> GetLocationRatesAsync(long lotId)
    {
        // The lot id goes into the path, and the rates are read with a GET.
        var request = BuildRequest($"/Lot/{lotId}/Rates", Method.Get);
        var response = await _client.ExecuteAsync<LocationRatesResponse>(request);

        this.CheckResponse(response);

        // On failure the caller receives an empty rates response, not null.
        return response.Data ?? new LocationRatesResponse();
    }

    /// <summary>
    /// Gets list of rule sets.
    /// </summary>
    public async Task<GetRuleSetsResponse> GetRuleSetAsync()
    {
        // GET with no filter, so the service decides which rule sets to return.
        var request = BuildRequest("/RuleSet", Method.Get);
        var response = await _client.ExecuteAsync<GetRuleSetsResponse>(request);

        this.CheckResponse(response);

        // Unlike the lot calls, the fallback object carries the client error message in Message,
        // so a caller can show why the list is empty.
        return response.Data ?? new GetRuleSetsResponse { Message = response.ErrorMessage };
    }

    /// <summary>
    /// Gets list of problems.
    /// </summary>
    /// <returns>Response with problems list.</returns>
    public async Task<GetProblemsResponse> GetProblemsAsync()
    {
        // Posts the active-only default filter to the problems resource.
        GetProblemsRequest requestData = new GetProblemsRequest
        {
            Filter = CreateDefaultFilter()
        };

        // The same Problems resource is used with GET in GetLotProblemsAsync. Here the POST method
        // and the filter body select the list-by-filter form.
        var request = BuildRequest("/Problems", Method.Post, requestData);
        var response = await _client.ExecuteAsync<GetProblemsResponse>(request);

        this.CheckResponse(response);

        // The fallback carries the client error message, as for rule sets.
        return response.Data ?? new GetProblemsResponse { Message = response.ErrorMessage };
    }

    /// <summary>
    /// Gets list of problems for particular <see cref="RuleSet"/> and <see cref="Lot"/>.
    /// </summary>
    /// <param name="lotId">Lot id.</param>
    /// <param name="ruleSetId">RuleSet id.</param>
    /// <returns>Response with problems list.</returns>
    public async Task<GetProblemsResponse> GetLotProblemsAsync(long lotId, long ruleSetId)
    {
        // The ids are sent as query values. For lot 12 and rule set 3 the request becomes
        // Problems?fkLot=12&fkRuleSet=3.
        var queryParams = new Dictionary<string, string>
        {
            { "fkLot", lotId.ToString() },
            { "fkRuleSet", ruleSetId.ToString() }
        };

        // The body is null, so no JSON body is attached to this GET.
        var request = BuildRequest("/Problems", Method.Get, null, queryParams);
        var response = await _client.ExecuteAsync<GetProblemsResponse>(request);

        this.CheckResponse(response);

        // On failure the fallback again carries the client error message.
        return response.Data ?? new GetProblemsResponse { Message = response.ErrorMessage };
    }

    /// <summary>
    /// Gets list of standard issues.
    /// </summary>
    /// <returns>Response with issue list.</returns>
    public async Task<GetIssuesResponse> GetIssuesAsync()
    {
        // Reads the standard issue list with a GET and no filter.
        var request = BuildRequest("/Issues", Method.Get);
        var response = await _client.ExecuteAsync<GetIssuesResponse>(request);

        this.CheckResponse(response);

        // On failure the fallback carries the client error message.
        return response.Data ?? new GetIssuesResponse { Message = response.ErrorMessage };
    }

    /// <summary>
    /// Gets list of issues for particular <see cref="Lot"/>.
    /// </summary>
    /// <param name="lotId">Lot id.</param>
    /// <returns>Response with issues list.</returns>
    public async Task<GetLotIssuesResponse> GetLotIssuesAsync(long lotId)
    {
        // The query is written into the resource string and not passed as queryParams. It survives
        // the URI resolution in BuildRequest, so lot 7 gives LotIssues?LotId=7.
        var request = BuildRequest($"/LotIssues?LotId={lotId}", Method.Get);
        var response = await _client.ExecuteAsync<GetLotIssuesResponse>(request);

        this.CheckResponse(response);

        // On failure the fallback carries the client error message.
        return response.Data ?? new GetLotIssuesResponse { Message = response.ErrorMessage };
    }

    /// <summary>
    /// Gets list of fields.
    /// </summary>
    /// <returns>Response with fields list.</returns>
    public async Task<GetFieldsResponse> GetFieldsAsync()
    {
        // Reads the field set with a GET.
        var request = BuildRequest("/FieldSet", Method.Get);
        var response = await _client.ExecuteAsync<GetFieldsResponse>(request);

        this.CheckResponse(response);

        // On failure an empty fields response is returned, with no message.
        return response.Data ?? new GetFieldsResponse();
    }

    /// <summary>
    /// Request Power Automate Integrations.
    /// </summary>
    /// <returns>Response with Power Automate Integrations list.</returns>
    public async Task<GetPowerAutomateIntegrationsResponse> GetPowerAutomateIntegrationsAsync()
    {
        // Reads the integration list with a GET.
        var request = BuildRequest("/PowerAutomateIntegrations", Method.Get);
        var response = await _client.ExecuteAsync<GetPowerAutomateIntegrationsResponse>(request);

        this.CheckResponse(response);

        // On failure an empty list response is returned.
        return response.Data ?? new GetPowerAutomateIntegrationsResponse();
    }

    /// <summary>
    /// Searches Power Automate Integrations.
    /// </summary>
    /// <param name="searchParams">Search parameters <see cref="PowerAutomateSearchRequest"/>.</param>
    /// <returns>Returns Power Automate Search Result.</returns>
    public async Task<PowerAutomateSearchResult> SearchPowerAutomateAsync(PowerAutomateSearchRequest searchParams)
    {
        // The parameters are wrapped in a property named searchParams, so the body is
        // {"searchParams": {...}} and not the fields at top level.
        var request = BuildRequest("/PowerAutomateIntegrations/Search", Method.Post, new { searchParams });
        var response = await _client.ExecuteAsync<SearchPowerAutomateIntegrationResponse>(request);

        this.CheckResponse(response);

        // When the service gives no SearchResult, a result is built here. It keeps the caller's
        // CallbackId so the caller can match it to its request. IsError is true unless the body
        // reported Success true, which includes the case of no body at all.
        return response.Data?.SearchResult ?? new PowerAutomateSearchResult
        { 
            CallbackId = searchParams.CallbackId,
            Data = response.Data?.Message,
            IsError = response.Data?.Success != true,
            ErrorMessage = response.Data?.Message
        };
    }

    /// <summary>
    /// The table name becomes a path segment. The default asks for the version of Issue.
    /// </summary>
    public async Task<long> GetRepositoryVersion(string tableName = "Issue")
    {
        var request = BuildRequest($"/RepositoryVersion/{tableName}", Method.Get);
        var response = await _client.ExecuteAsync<GetRepositoryVersionResponse>(request);

        this.CheckResponse(response);

        // A failed call and a stored version of 0 both return 0, so callers cannot tell them apart
        // from the value alone.
        return response.Data?.Version ?? 0;
    }

    /// <summary>
    /// Creates new or saves changes an existing ticket.
    /// </summary>
    /// <param name="ticket">Instance of <see cref="Ticket"/> which should be updated.</param>
    public async Task<bool> SaveTicketAsync(Ticket ticket)
    {
        // The ticket is wrapped in a property named ticket and sent with PUT.
        var request = BuildRequest("/Tickets", Method.Put, new { ticket = ticket });
        var response = await _client.ExecuteAsync(request);

        this.CheckResponse(response);

        // Only the HTTP outcome is reported. The response body is not read.
        return response.IsSuccessful;
    }

    public async Task<GetCallCentersResponse> GetCallCentersAsync()
    {
        // POST without a body. BuildRequest attaches no JSON when the body is null.
        var request =  BuildRequest("/CallCenter/List", Method.Post);
        var response = await _client.ExecuteAsync<GetCallCentersResponse>(request);

        this.CheckResponse(response);
        // On failure an empty call-center response is returned.
        return response.Data ?? new GetCallCentersResponse();
    }

    public async Task<GetParkonectCredentialsResponse> GetParkonectCredentialsAsync()
    {
        // POST without a body, same as the call-center list.
        var request = BuildRequest("/CallCenter/ParkonectCredentials", Method.Post);
        var response = await _client.ExecuteAsync<GetParkonectCredentialsResponse>(request);

        this.CheckResponse(response);
        // On failure an empty credentials response is returned.
        return response.Data ?? new GetParkonectCredentialsResponse();
    }

    /// <summary>
    /// Gets list of revenue control manufacturers.
    /// </summary>
    /// <returns>Response with list of manufacturers.</returns>
    public async Task<GetRevenueControlsResponse> GetRevenueControlsAsync()
    {
        // No method is given, so BuildRequest's default GET is used. Notifications, ticket
        // statuses and regions rely on the same default.
        var request = BuildRequest("/RevenueControl/Manufacturers");
        var response = await _client.ExecuteAsync<GetRevenueControlsResponse>(request);

        this.CheckResponse(response);

        // On failure an empty manufacturers response is returned.
        return response.Data ?? new GetRevenueControlsResponse();
    }

    public async Task<GetNotificationsResponse> GetNotificationsAsync()
    {
        // GET by default, with no filter.
        var request = BuildRequest("/Notification");
        var response = await _client.ExecuteAsync<GetNotificationsResponse>(request);

        this.CheckResponse(response);

        // On failure an empty notifications response is returned.
        return response.Data ?? new GetNotificationsResponse();
    }

    public async Task<GetTicketStatusesResponse> GetTicketStatusesAsync()
    {
        // GET by default.
        var request = BuildRequest("/Tickets/Statuses");
        var response = await _client.ExecuteAsync<GetTicketStatusesResponse>(request);

        this.CheckResponse(response);

        // On failure an empty statuses response is returned.
        return response.Data ?? new GetTicketStatusesResponse();
    }
    
    public async Task<GetRegionsResponse> GetRegionsAsync()
    {
        // GET by default.
        var request = BuildRequest("/Region");
        var response = await _client.ExecuteAsync<GetRegionsResponse>(request);

        this.CheckResponse(response);

        // On failure an empty regions response is returned.
        return response.Data ?? new GetRegionsResponse();
    }

    public async Task<GetCallCentersRegionHierarchyResponse> GetCallCenterRegionsHierarchyAsync(List<long> callCenterRegionIds)
    {
        // The id list is sent as a callCenterRegionIds property of the body.
        var request = BuildRequest("/Region/HierarchyList", Method.Post, new { callCenterRegionIds });
        var response = await _client.ExecuteAsync<GetCallCentersRegionHierarchyResponse>(request);

        this.CheckResponse(response);

        // On failure an empty hierarchy response is returned.
        return response.Data ?? new GetCallCentersRegionHierarchyResponse();
    }

    public async Task<AgentStatistic> GetAgentStatisticAsync()
    {
        // Reads the statistic for the current session's agent. No agent id is passed.
        var request = BuildRequest("/CallCenterStatistics/AgentStatistic", Method.Get);
        var response = await _client.ExecuteAsync<AgentStatisticResponse>(request);

        this.CheckResponse(response);

        // The statistic is taken out of its wrapper. An empty statistic stands in when there is no
        // body.
        return response.Data?.AgentStatistic ?? new AgentStatistic();
    }

    /// <summary>
    /// Unlike most getters this one can return null, which happens when nothing deserialized.
    /// </summary>
    public async Task<CallCenterSettings?> GetCallCenterSettings()
    {
        var request = BuildRequest("/CallCenter/Settings", Method.Get);
        var response = await _client.ExecuteAsync<CallCenterSettings>(request);

        this.CheckResponse(response);
        return response.Data;
    }

    /// <summary>
    /// Returns the whole RestResponse so the caller can inspect the status, the error text and Data
    /// itself. The failure is also logged.
    /// </summary>
    public async Task<RestResponse<SaveIncidentResponse>> SaveIncident(SaveIncidentRequest request)
    {
        // The request object is serialized as the body as it stands, without a wrapper.
        var restRequest = BuildRequest($"/Incident/WrapupAndSave", Method.Post, request);

         var response = await _client.ExecuteAsync<SaveIncidentResponse>(restRequest);

        this.CheckResponse(response);

        return response;
    }

    /// <summary>
    /// Saves the receipt.
    /// </summary>
    /// <param name="receipt">Receipt to save.</param>
    public async Task<bool> SaveReceiptAsync(Receipt receipt)
    {
        // The receipt is wrapped in a property named receipt, like tickets.
        var request = BuildRequest("/Incident/SendReceipt", Method.Post, new { receipt = receipt });
        var response = await _client.ExecuteAsync(request);

        this.CheckResponse(response);

        // Only the HTTP outcome is reported.
        return response.IsSuccessful;
    }

    /// <summary>
    /// Uploads a recorded video for an incident. The ids go in the query and the file goes as
    /// multipart form data.
    /// </summary>
    public async Task<(bool, string)> UploadVideoRecord(long incidentId, string agentSip, string filename)
    {
        // Incident and agent identifiers travel as query values, since the body is taken by the
        // file.
        var queryParams = new Dictionary<string, string>
        {
            { "IncidentId", incidentId.ToString() },
            { "AgentSip", agentSip },
        };

        var request = BuildRequest("/VideoRecord", Method.Post, queryParams: queryParams);
        // The file is attached under the form field name upload, read from the given path.
        request.AddFile("upload", filename);
        // The explicit header marks the request as multipart form data for the file upload.
        request.AddHeader("Content-Type", "multipart/form-data");

        RestResponse response = await _client.ExecuteAsync(request);

        this.CheckResponse(response);

        // Returns the success flag together with the status description, for example so a caller
        // can show why the upload failed.
        return (response.IsSuccessful, response.StatusDescription);
    }

    /// <summary>
    /// Fetches one page of call history as a report. Then it builds, at run time, a History-derived
    /// type that has a property for each requested dynamic field, and deserializes the rows into
    /// that type.
    /// </summary>
    public async Task<RefreshHistoryEventArgs> GetHistory(
        DateTime start,
        DateTime end,
        long? lotId,
        IEnumerable<Field> fields,
        IEnumerable<FilteringInfo> columnFilters,
        IEnumerable<SortingInfo> columnSorts,
        int limit = 20,
        int skip = 0)
    {
		// The fields are materialized once because they are used twice: in the report parameters
		// and in the derived type. Re-enumerating a lazy sequence could give different fields in
		// each place.
		List<Field> requiredFields = fields.ToList();
        // Requests the report named CallHistory as JSON. The filter carries the time window, the
        // lot, the column filters, the sorts and paging. The parameters carry the field list as a
        // JSON string.
        var request = BuildRequest("/Reports/Generate", Method.Post, new
            {
                reportName = "CallHistory",
                format = ReportFormat.Json,
                filter = GetHistoryFilteringRequest(start, end, lotId, columnFilters, columnSorts, limit, skip),
                parameters = GetHistoryParameters(requiredFields)
            });
        // Checked after the call only for logging. A failed call reaches the null check below
        // through a missing body.
        var response = await _client.ExecuteAsync<ReportResponse>(request);

        this.CheckResponse(response);

        // Create new type with fields, that are defined in json.
        Type? derivedType = DynamicTypeBuilder.CreateDerivedType(typeof(History), requiredFields.Select(f => ("DynamicFieldsJson", f.FieldName, f.Type)));

        // With no derived type or no report data, empty event args are returned, so callers see no
        // rows and a total of 0.
        if (derivedType is null || response.Data?.Data is null)
        {
            // Cannot process empty response.
            return new RefreshHistoryEventArgs();
        }

        // Closes the open generic CollectionResponse<> over the run-time type, so the deserializer
        // fills the dynamic field properties of each row.
        Type responseType = typeof(CollectionResponse<>).MakeGenericType(derivedType);
        // dynamic is needed because the element type exists only at run time. Data and Total below
        // are bound when the code runs.
        dynamic collectionResponse = JsonSerializer.Deserialize(response.Data.Data, responseType)!;

        // The rows are exposed as plain objects. Total falls back to 0 when it cannot be read.
        return new RefreshHistoryEventArgs
        {
            History = collectionResponse == null ? new List<object>() : (IEnumerable<object>)collectionResponse.Data,
            Total = collectionResponse?.Total ?? 0
        };
    }

    /// <summary>
    /// Sends new and previous notes for an incident, with the agent login and a flag that says
    /// whether to send an alert.
    /// </summary>
    public async Task<(bool Result, string? Error)> UpdateNotes(
        string? notes,
        string? oldNotes,
        string agentName,
        long incidentId,
        bool sendAlert)
    {
        // Both the old and the new notes are sent, together with the incident id, the agent login
        // and the alert flag.
        var request = BuildRequest("/Incident/UpdateNotes", Method.Post, new
        {
            incidentId = incidentId,
            agentLogin = agentName,
            notes = notes,
            oldNotes = oldNotes,
            sendAlert = sendAlert
        });

        // The body is read as a generic Response so that its Success flag and message are
        // available.
        var response = await _client.ExecuteAsync<Response>(request);

        this.CheckResponse(response);

        // Success needs both a successful HTTP call and Success true in the body. The body's
        // message is returned either way and may be null.
        return (response.IsSuccessful && (response.Data?.Success ?? false),
            response.Data?.Message);
    }

    /// <summary>
    /// Returns the raw response without CheckResponse, so failures here are left to the caller and
    /// are not logged.
    /// </summary>
    public async Task<RestResponse<RevenueValidationDiscountsResponse>> GetValidationDiscountsAsync(long lotId, string callId)
    {
        // A null call id is sent as an empty CallId value, so the query key is still present.
        var request = BuildRequest("/RevenueControl/ValidationPriceList", Method.Get, queryParams: new Dictionary<string, string>
        {
            ["LotId"] = lotId.ToString(),
            ["CallId"] = callId ?? string.Empty
        });

        // The raw response is passed back as received.
        return await _client.ExecuteAsync<RevenueValidationDiscountsResponse>(request);
    }

    /// <summary>
    /// Same query shape as the discounts call, and also not logged.
    /// </summary>
    public async Task<RestResponse<RevenueRatesResponse>> GetRatesAsync(long lotId, string callId)
    {
        var request = BuildRequest("/RevenueControl/Rates", Method.Get, queryParams: new Dictionary<string, string>
        {
            ["LotId"] = lotId.ToString(),
            ["CallId"] = callId ?? string.Empty
        });

        // ExecuteGetAsync sends the request as a GET whatever method it carries.
        return await _client.ExecuteGetAsync<RevenueRatesResponse>(request);
    }

    /// <summary>
    /// Sends a revenue-control command to the route the command names, with the command object
    /// itself as the JSON body.
    /// </summary>
    public async Task<TResponse> ExecuteRevenueControlCommandAsync<TResponse>(IRevenueControlCommandRequest commandRequest) where TResponse : Response
    {
        // The route comes from the command, so one method serves every command type.
        var request = BuildRequest(
			commandRequest.CommandRoute,
			Method.Post,
            body: commandRequest);

        // The response is read as the command's own response type.
        var response = await _client.ExecuteAsync<TResponse>(request);

		this.CheckResponse(response);

        // Any unsuccessful call, HTTP or transport, becomes an exception that carries the client
        // error message. Success needs both a success status and a completed request.
        if (!response.IsSuccessful)
		{
			// Represent rest client errors as exceptions.
			throw new System.Exception(response.ErrorMessage);
		}

        // On success the deserialized body is returned as it stands.
        return response.Data!;
	}

    /// <summary>
    /// Reads a lane state. The request object supplies the query values and is also attached as the
    /// body.
    /// </summary>
    public async Task<RestResponse<GetDataparkLaneResponse>> GetDataparkLaneAsync(GetDataparkLaneRequest requestData)
    {
        // The dictionary is built before BuildRequest runs. A null ServiceUrl therefore throws
        // ArgumentException before any request exists or is sent.
        var request = BuildRequest(
            $"/RevenueControl/DataparkLane",
            Method.Get,
            requestData,
            queryParams: new Dictionary<string, string>
            {
                ["serviceUrl"] = requestData.ServiceUrl ?? throw new ArgumentException("Service url should be assigned for Datapark lane request."),
                ["laneId"] = requestData.LaneId.ToString(),
                ["CallId"] = requestData.CallId ?? string.Empty
            });


        // The response is read as the lane response type.
        var response = await _client.ExecuteAsync<GetDataparkLaneResponse>(request);

        this.CheckResponse(response);

        // The raw response is returned after logging.
        return response;
    }

    /// <summary>
    /// Returns the raw response of a GET for the available actions, after logging any failure.
    /// </summary>
    public async Task<RestResponse<AmanoOneGetActionsResponse>> GetAmanoOneActionsAsync()
    {
        // A fixed actions resource, read with a GET.
        var request = BuildRequest($"/RevenueControl/AmanoOne/Actions", Method.Get);

        // Sent as GET through ExecuteGetAsync.
        var response = await _client.ExecuteGetAsync<AmanoOneGetActionsResponse>(request);

        // A failure is logged, and the raw response still goes back to the caller.
        this.CheckResponse(response);

        // The response is returned as received.
        return response;
    }

    /// <summary>
    /// Same pattern as the other action-list getters.
    /// </summary>
    public async Task<RestResponse<IPParkingGetActionsResponse>> GetIPParkingActionsAsync()
    {
        // A fixed actions resource for this integration.
        var request = BuildRequest($"/RevenueControl/IPParking/Actions", Method.Get);

        // Sent as GET through ExecuteGetAsync.
        var response = await _client.ExecuteGetAsync<IPParkingGetActionsResponse>(request);

        // A failure is logged and the raw response is still returned.
        this.CheckResponse(response);

        // The raw response is returned to the caller.
        return response;
    }

    /// <summary>
    /// Same pattern as the other action-list getters.
    /// </summary>
    public async Task<RestResponse<ParkingBaseGetActionsResponse>> GetParkingBaseActionsAsync()
    {
        // A fixed actions resource for this integration.
        var request = BuildRequest($"/RevenueControl/ParkingBase/Actions", Method.Get);

        // Sent as GET through ExecuteGetAsync.
        var response = await _client.ExecuteGetAsync<ParkingBaseGetActionsResponse>(request);

        // A failure is logged and the raw response is still returned.
        this.CheckResponse(response);

        // The raw response is returned to the caller.
        return response;
    }

    /// <summary>
    /// Same pattern as the other action-list getters.
    /// </summary>
    public async Task<RestResponse<ResolveParkingGetActionsResponse>> GetResolveParkingActionsAsync()
    {
        // A fixed actions resource for this integration.
        var request = BuildRequest($"/RevenueControl/ResolveParking/Actions", Method.Get);

        // Sent as GET through ExecuteGetAsync.
        var response = await _client.ExecuteGetAsync<ResolveParkingGetActionsResponse>(request);

        // A failure is logged and the raw response is still returned.
        this.CheckResponse(response);

        // The raw response is returned to the caller.
        return response;
    }

    /// <summary>
    /// Returns the raw SIP data response so the caller can check both the status and the body.
    /// </summary>
    public async Task<RestResponse<GetCallCenterLiteSipDataResponse>> GetCallCenterLiteSipData()
    {
        // GET on a fixed resource with no parameters.
        var request = BuildRequest($"/CallCenter/Lite/SipData", Method.Get);

        // The body is read as the SIP data response.
        var response = await _client.ExecuteAsync<GetCallCenterLiteSipDataResponse>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // The raw response is returned to the caller.
        return response;
    }

    /// <summary>
    /// Posts the queue status request as the body as it stands and returns the raw response.
    /// </summary>
    public async Task<RestResponse<Response>> SetQueueStatus(SetCCLQueueStatusRequest request)
    {
        // The request object is the whole body.
        var restRequest = BuildRequest($"/CallCenter/Lite/SetQueueStatus", Method.Post, request);

        // The reply is read as a generic Response.
        var response = await _client.ExecuteAsync<Response>(restRequest);

        // A failure is logged.
        this.CheckResponse(response);

        // The raw response is returned.
        return response;
    }

    /// <summary>
    /// Same pattern as SetQueueStatus, for the agent status.
    /// </summary>
    public async Task<RestResponse<Response>> SetAgentStatus(SetCCLAgentStatusRequest request)
    {
        // The request object is the whole body.
        var restRequest = BuildRequest($"/CallCenter/Lite/SetAgentStatus", Method.Post, request);

        // The reply is read as a generic Response.
        var response = await _client.ExecuteAsync<Response>(restRequest);

        // A failure is logged.
        this.CheckResponse(response);

        // The raw response is returned.
        return response;
    }

    /// <summary>
    /// The dates use the invariant sortable format, yyyy-MM-ddTHH:mm:ss, with no offset or
    /// fraction, so the culture of the machine does not change the query.
    /// </summary>
    public async Task<RefreshOcraReservationsEventArgs> GetOcraReservationsAsync(string ocraLocationId, DateTime start, DateTime end)
    {
        var request = BuildRequest($"/Ocra/Reservation", Method.Get, queryParams: new Dictionary<string, string>
        {
            ["LocationId"] = ocraLocationId,
            ["StartDate"] = start.ToString("s", CultureInfo.InvariantCulture),
            ["EndDate"] = end.ToString("s", CultureInfo.InvariantCulture)
        });
        // The body is read as a generic Response holding reservations.
        var response = await _client.ExecuteAsync<Response<OcraReservation>>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // Success follows the HTTP status only. An error message is set only on failure, taken
        // from the body, then the exception, then the client error. Reservations may be null.
        return new RefreshOcraReservationsEventArgs()
        {
            Success = response.IsSuccessStatusCode,
            ResponseErrorMessage = !response.IsSuccessStatusCode ? (response.Data?.Message ?? response.ErrorException?.Message ?? response.ErrorMessage) : null,
            Reservations = response.Data?.Data
        };
    }

    /// <summary>
    /// Gets list of Parking Base reservations.
    /// </summary>
    /// <param name="lotId">Lot ID.</param>
    /// <param name="startDateTime">Start date/time.</param>
    /// <param name="endDateTime">End date/time.</param>
    /// <returns>Response with reservations list.</returns>
    public async Task<Response<ParkingBaseReservation>> GetParkingBaseReservationsAsync(
        long lotId,
        DateTime? startDateTime,
        DateTime? endDateTime,
        int limit = 1000,
        int skip = 0)
    {
        // Limit and Skip are always sent, with defaults of 1000 and 0. The lot id is the only
        // required filter.
        var queryParams = new Dictionary<string, string>
        {
            ["LotId"] = lotId.ToString(),
            ["Limit"] = limit.ToString(),
            ["Skip"] = skip.ToString()
        };

        // Absent dates are left out of the query, not sent as empty values.
        if (startDateTime.HasValue)
        {
            // The round-trip "o" format keeps fractions of a second, and for local or UTC values
            // it also keeps the offset or Z. Values of unspecified kind carry no offset.
            queryParams["StartDateTime"] = startDateTime.Value.ToString("o");
        }

        // An absent end date is likewise left out of the query.
        if (endDateTime.HasValue)
        {
            // Formatted like the start value.
            queryParams["EndDateTime"] = endDateTime.Value.ToString("o");
        }

        // The query values are added by BuildRequest.
        var request = BuildRequest("/ParkingBase/Reservation", Method.Get, queryParams: queryParams);
        // The body is read as a generic Response holding reservations.
        var response = await _client.ExecuteAsync<Response<ParkingBaseReservation>>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // When no body arrived, a Success false response carrying the client error message is
        // returned, so callers can always check Success.
        return response.Data ?? new Response<ParkingBaseReservation>
        {
            Success = false,
            Message = response.ErrorMessage
        };
    }

    /// <summary>
    /// Searches Parking Base reservations with optional filters.
    /// </summary>
    /// <param name="lotId">Required Lot (facility) ID.</param>
    /// <param name="licencePlate">Optional license plate filter.</param>
    /// <param name="phoneNumber">Optional phone number filter.</param>
    /// <param name="email">Optional email filter.</param>
    /// <param name="startDateTime">Optional start date/time filter.</param>
    /// <param name="endDateTime">Optional end date/time filter.</param>
    /// <param name="limit">Response limit.</param>
    /// <param name="skip">Response skip count.</param>
    public async Task<Response<ParkingBaseReservation>> SearchParkingBaseReservationsAsync(
        long lotId,
        string? licencePlate,
        string? phoneNumber,
        string? email,
        DateTime? startDateTime,
        DateTime? endDateTime,
        int limit = 1000,
        int skip = 0)
    {
        // Paging values are always sent. Every other filter is optional.
        var queryParams = new Dictionary<string, string>
        {
            ["LotId"] = lotId.ToString(),
            ["Limit"] = limit.ToString(),
            ["Skip"] = skip.ToString()
        };

        // Filters that are null, empty or whitespace are left out, so the service never receives
        // blank filter values.
        if (!string.IsNullOrWhiteSpace(licencePlate))
        {
            // Added only when the plate filter has content.
            queryParams["LicencePlate"] = licencePlate;
        }

        // Added only when the phone filter has content.
        if (!string.IsNullOrWhiteSpace(phoneNumber))
        {
            // Sent under the key PhoneNumber.
            queryParams["PhoneNumber"] = phoneNumber;
        }

        // Added only when the e-mail filter has content.
        if (!string.IsNullOrWhiteSpace(email))
        {
            // Sent under the key Email.
            queryParams["Email"] = email;
        }

        // Absent dates are left out, as in GetParkingBaseReservationsAsync.
        if (startDateTime.HasValue)
        {
            // Uses the same "o" formatting as the plain reservation list.
            queryParams["StartDateTime"] = startDateTime.Value.ToString("o");
        }

        // An absent end date is left out.
        if (endDateTime.HasValue)
        {
            // Uses the same "o" formatting.
            queryParams["EndDateTime"] = endDateTime.Value.ToString("o");
        }

        // Sent as a GET to the search resource with the collected query values.
        var request = BuildRequest("/ParkingBase/Reservation/Search", Method.Get, queryParams: queryParams);
        // The body is read as a generic Response holding reservations.
        var response = await _client.ExecuteAsync<Response<ParkingBaseReservation>>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // With no body, a Success false response with the client error message is returned.
        return response.Data ?? new Response<ParkingBaseReservation>
        {
            Success = false,
            Message = response.ErrorMessage
        };
    }

    /// <summary>
    /// Gets Parking Base monthly parkers (by account/vehicle/permit) for a given lot.
    /// </summary>
    public async Task<Response<ParkingBaseMonthlyParker>> GetParkingBaseMonthlyParkersAsync(long lotId, string phone, string email, string accountNumber, string licensePlate)
    {
        // Only the lot id is always sent. There is no paging here.
        var queryParams = new Dictionary<string, string>
        {
            ["LotId"] = lotId.ToString()
        };

        // Filters that are null, empty or whitespace are left out.
        if (!string.IsNullOrWhiteSpace(phone))
        {
            // Here the phone filter goes under the key Phone.
            queryParams["Phone"] = phone;
        }

        // Added only when the e-mail filter has content.
        if (!string.IsNullOrWhiteSpace(email))
        {
            // Sent under the key Email.
            queryParams["Email"] = email;
        }

        // Added only when the account number has content.
        if (!string.IsNullOrWhiteSpace(accountNumber))
        {
            // Sent under the key AccountNumber.
            queryParams["AccountNumber"] = accountNumber;
        }

        // Added only when the plate has content.
        if (!string.IsNullOrWhiteSpace(licensePlate))
        {
            // Sent under the key LicensePlate.
            queryParams["LicensePlate"] = licensePlate;
        }

        // Sent as a GET to the monthly parker resource.
        var request = BuildRequest("/ParkingBase/MonthlyParker", Method.Get, queryParams: queryParams);
        // The body is read as a generic Response holding monthly parkers.
        var response = await _client.ExecuteAsync<Response<ParkingBaseMonthlyParker>>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // With no body, a Success false response with the client error message is returned.
        return response.Data ?? new Response<ParkingBaseMonthlyParker>
        {
            Success = false,
            Message = response.ErrorMessage
        };
    }



    /// <summary>
    /// Gets Parking Base tickets by LicensePlate, Email, or Phone for a given lot.
    /// </summary>
    public async Task<Response<ParkingBaseTicket>> GetParkingBaseTicketsAsync(
        long lotId,
        string licensePlate,
        string email,
        string phone,
        string name,
        string ticketType,
        string? ticketNumber = null,
        DateTime? date = null)
    {
        // The lot id is the only value that is always sent.
        var queryParams = new Dictionary<string, string>
        {
            ["LotId"] = lotId.ToString()
        };

        // Each text filter is added only when it is not null, empty or whitespace.
        if (!string.IsNullOrWhiteSpace(licensePlate))
        {
            // Sent under the key LicensePlate.
            queryParams["LicensePlate"] = licensePlate;
        }

        // Added only when the e-mail filter has content.
        if (!string.IsNullOrWhiteSpace(email))
        {
            // Sent under the key Email.
            queryParams["Email"] = email;
        }

        // Added only when the phone filter has content.
        if (!string.IsNullOrWhiteSpace(phone))
        {
            // Sent under the key Phone.
            queryParams["Phone"] = phone;
        }

        // Added only when the name filter has content.
        if (!string.IsNullOrWhiteSpace(name))
        {
            // Sent under the key Name.
            queryParams["Name"] = name;
        }

        // Added only when the ticket type has content.
        if (!string.IsNullOrWhiteSpace(ticketType))
        {
            // Sent under the key TicketType.
            queryParams["TicketType"] = ticketType;
        }

        // The optional ticket number follows the same blank check.
        if (!string.IsNullOrWhiteSpace(ticketNumber))
        {
            // Sent under the key TicketNumber.
            queryParams["TicketNumber"] = ticketNumber;
        }

        // The optional date is sent only when present.
        if (date.HasValue)
        {
            // Formatted with the round-trip "o" format.
            queryParams["Date"] = date.Value.ToString("o");
        }

        // Sent as a GET to the ticket resource.
        var request = BuildRequest("/ParkingBase/Ticket", Method.Get, queryParams: queryParams);
        // The body is read as a generic Response holding tickets.
        var response = await _client.ExecuteAsync<Response<ParkingBaseTicket>>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // With no body, a Success false response with the client error message is returned.
        return response.Data ?? new Response<ParkingBaseTicket>
        {
            Success = false,
            Message = response.ErrorMessage
        };
    }

    /// <summary>
    /// Resets Parking Base reservation status to 0.
    /// </summary>
    /// <param name="lotId">Parking Base lot ID.</param>
    /// <param name="reservationCode">Reservation code (PBCode) from incident Details JSON.</param>
    /// <param name="permitId">Permit ID.</param>
    /// <param name="vehicleId">Vehicle ID.</param>
    /// <returns>True if successful, false otherwise.</returns>
    public async Task<bool> ResetReservationStatusAsync(long lotId, string reservationCode, string permitId, string vehicleId)
    {
        // All four identifiers travel in the JSON body of a PUT.
        var requestBody = new
        {
            lotId = lotId,
            reservationCode = reservationCode,
            permitId = permitId,
            vehicleId = vehicleId
        };

        // Sent as a PUT to the reset resource.
        var request = BuildRequest("/ParkingBase/Reservation/ResetStatus", Method.Put, requestBody);
        // The reply is read as a generic Response.
        RestResponse<Response> response = await _client.ExecuteAsync<Response>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // The result is the body's Success flag. A success status whose body says Success false
        // returns false, and a missing body also returns false.
        return response.Data?.Success ?? false;
    }

    /// <summary>
    /// Resets Parking Base monthly parker pass back on exit value to 0.
    /// </summary>
    /// <param name="lotId">Parking Base lot ID.</param>
    /// <param name="accountId">Account ID.</param>
    /// <param name="plate">Plate number.</param>
    /// <param name="permitId">Permit ID.</param>
    /// <returns>True if successful, false otherwise.</returns>
    public async Task<bool> ResetMonthlyParkerPassBackAsync(long lotId, string accountId, string plate, string permitId)
    {
        // All four identifiers travel in the JSON body, this time with POST.
        var requestBody = new
        {
            lotId = lotId,
            accountId = accountId,
            plate = plate,
            permitId = permitId
        };

        // Sent as a POST to the pass-back reset resource.
        var request = BuildRequest("/ParkingBase/MonthlyParker/ResetPassBack", Method.Post, requestBody);
        // The reply is read as a generic Response.
        RestResponse<Response> response = await _client.ExecuteAsync<Response>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // As with the reservation reset, only the body's Success flag decides the result.
        return response.Data?.Success ?? false;
    }

    /// <summary>
    /// The token is handed to the execution, so the caller can cancel the request in flight.
    /// </summary>
    public async Task<CustomerConfig?> GetCustomerConfigAsync(CancellationToken token = default)
    {
        var request = BuildRequest("/CustomerConfig", Method.Get);
        // The token is passed through to ExecuteAsync.
        var response = await _client.ExecuteAsync<GetCustomerConfigResponse>(request, token);

        // A failure is logged.
        CheckResponse(response);
        // Returns null when the call failed or the body had no data.
        return response?.Data?.Data;
    }

    public async Task<Guid?> GetVoiceBotConferenceIdAsync(string callerId)
    {
        // The caller id is escaped before it goes into the query string, for example "a b+c"
        // becomes "a%20b%2Bc", so spaces and plus signs reach the service unchanged.
        var request =  BuildRequest($"/VoiceBotCall/FindConferenceId?CallerId={Uri.EscapeDataString(callerId)}", Method.Get);
        var response = await _client.ExecuteAsync<FindVoiceBotConferenceIdResponse>(request);

        // A failure is logged.
        this.CheckResponse(response);
        // Null means no conference id was found or the call failed.
        return response.Data?.ConferenceId;
    }

    /// <summary>
    /// Never throws. Any exception while the request is built or sent is logged and turned into
    /// false.
    /// </summary>
    public async Task<bool> IsConferenceExistsAsync(string accountId, string conferenceId)
    {
        try
        {
            // Posts the account and conference identifiers as the body.
            var request = BuildRequest(
                "/VoiceBotCall/IsConferenceExists",
                Method.Post,
                new
                {
                    accountId,
                    conferenceId
                });

            // No CheckResponse here, so a failed status is not logged and simply yields false.
            var response = await _client.ExecuteAsync<Response>(request);

            // Both the HTTP call and the body's Success flag must succeed.
            return response.IsSuccessful && response.Data?.Success == true;
        }
        catch (Exception ex)
        {
            // Only exceptions reach this log. Unsuccessful responses return false above without
            // logging.
            _logger.LogError(ex, "Failed to receive IsConferenceExists response");
        }

        // Reached only after an exception has been caught and logged.
        return false;
    }

    /// <summary>
    /// Forwards DTMF digits to a conference participant. The call throws on a non-success status
    /// and returns nothing otherwise.
    /// </summary>
    public async Task SendDtmfToParkerAsync(string conferenceId, string callerId, string accountId, string participantId, string dtmf)
    {
        // Every identifier, and the digits, travel in the JSON body.
        var request = BuildRequest("/VoiceBotCall/SendDtmf", Method.Post, new
        {
            callerId = callerId,
            conferenceId = conferenceId,
            accountId = accountId,
            participantId = participantId,
            dtmf = dtmf
        });

        // The reply is read as a generic Response.
        var response = await _client.ExecuteAsync<Response>(request);

        // Only the status code is checked. A success status with Success false in the body does
        // not throw.
        ThrowIfFailed(response);
    }

    /// <summary>
    /// Posts with no body. The location and lane ids are written into the path.
    /// </summary>
    public async Task SendDtmfToOngoingCallAsync(long locationId, long laneId)
    {
        // Both ids become path segments.
        var request = BuildRequest($"/VoicePlatform/Location/{locationId}/Lane/{laneId}/OngoingCallDtmf", Method.Post);

        // The reply is read as a generic Response.
        var response = await _client.ExecuteAsync<Response>(request);

        // A non-success status throws an ApplicationException.
        ThrowIfFailed(response);
    }

    /// <summary>
    /// The station id is inserted into the path as given, and the request uses the default GET.
    /// </summary>
    public async Task<NoodoeStationResponse> GetNoodoeStationAsync(string stationId)
    {
        // The station id is written straight into the path.
        var request = BuildRequest($"/noodoe/stations/{stationId}");
        // The body is read as the station response.
        var response = await _client.ExecuteAsync<NoodoeStationResponse>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // On failure an empty station response is returned.
        return response.Data ?? new NoodoeStationResponse();
    }

    /// <summary>
    /// Same pattern for the station's tariff.
    /// </summary>
    public async Task<NoodoeStationTariffResponse> GetNoodoeStationTariffAsync(string stationId)
    {
        // The station id is written into the path with a tariff segment.
        var request = BuildRequest($"/noodoe/stations/{stationId}/tariff");
        // The body is read as the tariff response.
        var response = await _client.ExecuteAsync<NoodoeStationTariffResponse>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // On failure an empty tariff response is returned.
        return response.Data ?? new NoodoeStationTariffResponse();
    }

    /// <summary>
    /// Same pattern keyed by site id.
    /// </summary>
    public async Task<NoodoeSiteResponse> GetLocationNoodoeSiteAsync(string siteId)
    {
        // The site id is written into the path.
        var request = BuildRequest($"/noodoe/sites/{siteId}");
        // The body is read as the site response.
        var response = await _client.ExecuteAsync<NoodoeSiteResponse>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // On failure an empty site response is returned.
        return response.Data ?? new NoodoeSiteResponse();
    }

    /// <summary>
    /// Station commands return a pair: the success flag, and the client error message or, when that
    /// is null, the HTTP status description.
    /// </summary>
    public async Task<(bool Value, string Error)> StartChargingNoodoeStationAsync(string stationId, string portId)
    {
        // The port id is the only body value.
        var request = BuildRequest($"/noodoe/stations/{stationId}/commands/startSession", Method.Post, new
        {
            portId = portId
        });

        // The reply is read as a generic Response, though only the HTTP outcome is used.
        var response = await _client.ExecuteAsync<Response>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // The body's Success flag is not read. Only the HTTP outcome counts.
        return (response.IsSuccessful, response.ErrorMessage ?? response.StatusDescription);
    }

    /// <summary>
    /// Mirrors the start command with the stopSession command.
    /// </summary>
    public async Task<(bool Value, string Error)> StopChargingNoodoeStationAsync(string stationId, string portId)
    {
        // The port id is the only body value.
        var request = BuildRequest($"/noodoe/stations/{stationId}/commands/stopSession", Method.Post, new
        {
            portId = portId
        });

        // The reply is read as a generic Response.
        var response = await _client.ExecuteAsync<Response>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // The pair is built the same way as for start.
        return (response.IsSuccessful, response.ErrorMessage ?? response.StatusDescription);
    }

    /// <summary>
    /// Reset takes no body.
    /// </summary>
    public async Task<(bool Value, string Error)> ResetNoodoeStationAsync(string stationId)
    {
        // POST with no body.
        var request = BuildRequest($"/noodoe/stations/{stationId}/commands/reset", Method.Post);

        // The reply is read as a generic Response.
        var response = await _client.ExecuteAsync<Response>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // The pair is built the same way as for the other station commands.
        return (response.IsSuccessful, response.ErrorMessage ?? response.StatusDescription);
    }

    /// <summary>
    /// Sends the enabled flag with PUT.
    /// </summary>
    public async Task<(bool Value, string Error)> SetMaintenanceModeNoodoeStationAsync(string stationId, bool enabled)
    {
        // The flag is the only body value.
        var request = BuildRequest($"/noodoe/stations/{stationId}/settings/maintenanceMode", Method.Put, new
        {
            enabled = enabled
        });

        // The reply is read as a generic Response.
        var response = await _client.ExecuteAsync<Response>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // The pair is built the same way as for the other station commands.
        return (response.IsSuccessful, response.ErrorMessage ?? response.StatusDescription);
    }

    /// <summary>
    /// The optional from and to bounds are sent in a JSON body of this GET, not as query values.
    /// Absent bounds are still part of that body.
    /// </summary>
    public async Task<NoodoeStationChargeSessionsResponse> GetNoodoeStationChargeSessionsAsync(string stationId, DateTimeOffset? from, DateTimeOffset? to)
    {
        // The bounds become properties of the body.
        var request = BuildRequest($"/noodoe/stations/{stationId}/chargeSessions", Method.Get, new
            {
                from = from,
                to = to
            });

        // The body is read as the charge sessions response.
        var response = await _client.ExecuteAsync<NoodoeStationChargeSessionsResponse>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // On failure an empty sessions response is returned.
        return response.Data ?? new NoodoeStationChargeSessionsResponse();
    }

    /// <summary>
    /// Reads one charge session, with its id written into the path.
    /// </summary>
    public async Task<NoodoeChargeSessionResponse> GetNoodoeChargeSessionAsync(string sessionId)
    {
        // GET by default.
        var request = BuildRequest($"/noodoe/chargeSessions/{sessionId}");
        // The body is read as the single session response.
        var response = await _client.ExecuteAsync<NoodoeChargeSessionResponse>(request);

        // A failure is logged.
        this.CheckResponse(response);

        // On failure an empty session response is returned.
        return response.Data ?? new NoodoeChargeSessionResponse();
    }

    /// <summary>
    /// The dates use the invariant sortable format, as in the reservation query. There is no
    /// CheckResponse, so failures are not logged.
    /// </summary>
    public async Task<GetMittePlannedUsesResponse> GetMittePlannedUsesAsync(string facilityId, DateTime start, DateTime end)
    {
        // Facility and both dates travel as query values.
        var request = BuildRequest("/Mitte/PlannedUses", Method.Get, queryParams: new Dictionary<string, string>
        {
            ["FacilityId"] = facilityId,
            ["Start"] = start.ToString("s", CultureInfo.InvariantCulture),
            ["End"] = end.ToString("s", CultureInfo.InvariantCulture)
        });

        // The body is read as a generic Response holding planned uses.
        var response = await _client.ExecuteAsync<Response<MittePlannedUse>>(request);
        // Success comes from the HTTP status alone. Message and Data are copied from the body and
        // are null when there is none.
        return new GetMittePlannedUsesResponse()
        {
            Success = response.IsSuccessStatusCode,
            Message = response.Data?.Message,
            Data = response.Data?.Data
        };
    }

    /// <summary>
    /// Same pattern as the planned uses call, for sessions.
    /// </summary>
    public async Task<GetMitteSessionsResponse> GetMitteSessionsAsync(string facilityId, DateTime start, DateTime end)
    {
        // Facility and both dates travel as query values.
        var request = BuildRequest("/Mitte/Sessions", Method.Get, queryParams: new Dictionary<string, string>
        {
            ["FacilityId"] = facilityId,
            ["Start"] = start.ToString("s", CultureInfo.InvariantCulture),
            ["End"] = end.ToString("s", CultureInfo.InvariantCulture)
        });

        // The body is read as a generic Response holding sessions.
        var response = await _client.ExecuteAsync<Response<MitteSession>>(request);
        // Success comes from the HTTP status. Message and Data may be null.
        return new GetMitteSessionsResponse()
        {
            Success = response.IsSuccessStatusCode,
            Message = response.Data?.Message,
            Data = response.Data?.Data
        };
    }

    /// <summary>
    /// Runs two requests one after the other, monthly and then hourly, and merges their rows into
    /// one response.
    /// </summary>
    public async Task<GetParkchirpTransactionsResponse> GetParkchirpTransactionsAsync(string facilityId, DateTime start, DateTime end)
    {
        // The transient request starts only after this one has finished.
        var responseMonthly = await this.GetParkchirpTransactionsByTypeAsync(facilityId, start, end, "monthly");
        // Rows of this type are labelled Transient below.
        var responseTransient = await this.GetParkchirpTransactionsByTypeAsync(facilityId, start, end, "hourly");

        // The merged list holds the monthly rows first, then the transient ones.
        var data = new List<ParkchirpTransaction>();
        // A side with no data adds nothing.
        if (responseMonthly.Data != null)
        {
            // Each row's Type is overwritten with a fixed label, whatever the service sent.
            responseMonthly.Data.ForEach(t => t.Type = "Monthly");
            data.AddRange(responseMonthly.Data);
        }
        // A side with no data adds nothing.
        if (responseTransient.Data != null)
        {
            // Each transient row is labelled Transient.
            responseTransient.Data.ForEach(t => t.Type = "Transient");
            data.AddRange(responseTransient.Data);
        }

        // Success is true when either request succeeded. The messages are joined with a comma even
        // when null, so a monthly "x" with no transient message gives "x,". The monthly
        // AppErrorCode wins when both are set.
        return new GetParkchirpTransactionsResponse()
        {
            Success = responseMonthly.Success || responseTransient.Success,
            Message = $"{responseMonthly.Message},{responseTransient.Message}",
            Data = data,
            AppErrorCode = responseMonthly.AppErrorCode ?? responseTransient.AppErrorCode
        };
    }

    /// <summary>
    /// Fetches one transaction type. The type string becomes the last path segment.
    /// </summary>
    private async Task<GetParkchirpTransactionsResponse> GetParkchirpTransactionsByTypeAsync(string facilityId, DateTime start, DateTime end, string type)
    {
        // Facility and both dates travel as query values in the invariant sortable format.
        var request = BuildRequest($"/Parkchirp/Enforcements/{type}", Method.Get, queryParams: new Dictionary<string, string>
        {
            ["FacilityId"] = facilityId,
            ["Start"] = start.ToString("s", CultureInfo.InvariantCulture),
            ["End"] = end.ToString("s", CultureInfo.InvariantCulture)
        });

        // The body is read as a generic Response holding transactions.
        var response = await _client.ExecuteAsync<Response<ParkchirpTransaction>>(request);
        // Success follows the HTTP status. The body's message, data and app error code are copied
        // and may be null.
        return new GetParkchirpTransactionsResponse()
        {
            Success = response.IsSuccessStatusCode,
            Message = response.Data?.Message,
            Data = response.Data?.Data,
            AppErrorCode = response.Data?.AppErrorCode
        };
    }

    /// <summary>
    /// Returns true for any success status without reading the body. On failure it logs the body's
    /// message, which may be null, and returns false.
    /// </summary>
    public async Task<bool> SendSmsAsync(string number, string message, long callCenterId)
    {
        // Number, text and call-center id travel in the JSON body.
        var request = BuildRequest("/sms", Method.Post, new
        {
            number = number,
            message = message,
            callCenterId = callCenterId
        });
        // The reply is read as a generic Response so its message can be logged.
        var response = await _client.ExecuteAsync<Response>(request).ConfigureAwait(false);

        // Only the status code decides the outcome.
        if (response.IsSuccessStatusCode)
        {
            return true;
        }

        // The body's message is logged and may be null.
        _logger.LogError("Failed to send SMS: {error}", response.Data?.Message);
        return false;
    }

    /// <summary>
    /// Every filter goes in the JSON body of a POST. Absent lane and dates are sent as part of the
    /// body.
    /// </summary>
    public async Task<GetInexEventsResponse> GetInexEventsAsync(long lotId, long? laneId, DateTimeOffset? start, DateTimeOffset? end, string licensePlateNumber, int count)
    {
        // The count is sent along with the filters.
        var request = BuildRequest("/Inex/Events", Method.Post, new
        {
            lotId = lotId,
            laneId = laneId,
            start = start,
            end = end,
            licensePlateNumber = licensePlateNumber,
            count = count
        });

        // The body is read as a generic Response holding events.
        var response = await _client.ExecuteAsync<Response<InexEvent>>(request);
        // Success follows the HTTP status. The other fields are copied from the body and may be
        // null.
        return new GetInexEventsResponse()
        {
            Success = response.IsSuccessStatusCode,
            Message = response.Data?.Message,
            Data = response.Data?.Data,
            AppErrorCode = response.Data?.AppErrorCode
        };
    }

    /// <summary>
    /// Same response mapping as GetInexEventsAsync, filtered only by lot and optional lane.
    /// </summary>
    public async Task<GetInexEventsResponse> GetInexLastEventsAsync(long lotId, long? laneId)
    {
        // Lot and lane travel in the JSON body.
        var request = BuildRequest("/Inex/Events/Last", Method.Post, new
        {
            lotId = lotId,
            laneId = laneId,
        });

        // The body is read as a generic Response holding events.
        var response = await _client.ExecuteAsync<Response<InexEvent>>(request);
        // Mapped the same way as GetInexEventsAsync.
        return new GetInexEventsResponse()
        {
            Success = response.IsSuccessStatusCode,
            Message = response.Data?.Message,
            Data = response.Data?.Data,
            AppErrorCode = response.Data?.AppErrorCode
        };
    }

    /// <summary>
    /// Returns the live feed address, or an empty string on failure or when no address came back.
    /// Callers must treat empty as "no feed".
    /// </summary>
    public async Task<string> GetLiveFeedUrlAsync(int domainId, string cameraId)
    {
        // Domain and camera ids are written into the path, and the request uses the default GET.
        var request = BuildRequest($"/Axxon/Domains/{domainId}/Cameras/{cameraId}/Live");
        // The body is read as the live feed response.
        var response = await _client.ExecuteAsync<AxxonLiveFeedResponse>(request);

        // Only the status code decides between the two outcomes.
        if (response.IsSuccessStatusCode)
        {
            return response?.Data?.FeedUrl ?? string.Empty;
        }

        // The failure is logged with the body's message.
        _logger.LogError("Failed to get live feed: {error}", response.Data?.Message);
        return string.Empty;
    }

    /// <summary>
    /// Same outcome rules as the live feed, for archived video.
    /// </summary>
    public async Task<string> GetArchiveFeedUrlAsync(int domainId, string cameraId, DateTime startDate, short speed)
    {
        // The start time is formatted with the invariant round-trip format and escaped, and the
        // speed is appended as a plain number.
        var request = BuildRequest($"/Axxon/Domains/{domainId}/Cameras/{cameraId}/Archive?StartDate={Uri.EscapeDataString(startDate.ToString("O", CultureInfo.InvariantCulture))}&Speed={speed}");
        // The body is read as the archive feed response.
        var response = await _client.ExecuteAsync<AxxonArchiveFeedResponse>(request);

        // Only the status code decides between the two outcomes.
        if (response.IsSuccessStatusCode)
        {
            return response?.Data?.FeedUrl ?? string.Empty;
        }

        // The failure is logged with the body's message.
        _logger.LogError("Failed to get archive feed: {error}", response.Data?.Message);
        return string.Empty;
    }

    /// <summary>
    /// Returns the image as the raw response bytes. The typed deserialization is not used. Null
    /// means failure.
    /// </summary>
    public async Task<byte[]?> GetLivePreviewAsync(int domainId, string cameraId)
    {
        // Domain and camera ids are written into the path.
        var request = BuildRequest($"/Axxon/Domains/{domainId}/Cameras/{cameraId}/LivePreview");
        // The typed result is ignored, and the raw bytes below are what the caller gets.
        var response = await _client.ExecuteAsync<byte[]>(request);

        // Only the status code decides the outcome.
        if (response.IsSuccessStatusCode)
        {
            return response.RawBytes ?? null;
        }

        // A failure is logged without details from the response.
        _logger.LogError("Failed to get preview image");
        return null;
    }

    /// <summary>
    /// Returns null when nothing deserialized. Otherwise it copies each setting into a new
    /// WebRtcServerConfig.
    /// </summary>
    public async Task<WebRtcServerConfig?> GetSettings(CancellationToken token = default)
    {
        // GET on a fixed settings resource.
        var request = BuildRequest("/WebRtc/Settings", Method.Get);
        // The token lets the caller cancel the request.
        var response = await _client.ExecuteAsync<WebRtcSettingsResponse>(request, token);

        // A failure is logged.
        this.CheckResponse(response);

        // No data means there is no configuration to build.
        if (response.Data is null)
        {
            return null;
        }

        // The settings are copied field by field, so the config does not reference the response
        // object.
        return new WebRtcServerConfig()
        {
            Enabled = response.Data!.Enabled,
            UseRelayTransport = response.Data!.UseRelayTransport,
            StunServer = response.Data!.StunServer,
            TurnServer = response.Data!.TurnServer,
            VideoStreamDirection = response.Data!.VideoStreamDirection,
            FirstExternalStunServer = response.Data!.FirstExternalStunServer,
            SecondExternalStunServer = response.Data!.SecondExternalStunServer
        };
    }

    /// <summary>
    /// Builds every request against the current base address. Query values and a JSON body are
    /// added only when they are given.
    /// </summary>
    private RestRequest BuildRequest(string resource, Method method = Method.Get, object? body = null, Dictionary<string,string>? queryParams = null)
    {
        // Leading slashes are trimmed because a rooted resource would resolve from the host root
        // and drop the api/ segment. "/Lot/List" therefore becomes Lot/List under the base. A
        // query written into the resource string is kept.
        var request = new RestRequest(new Uri(_baseUri, resource.TrimStart('/')), method);

        // A null or empty dictionary adds nothing.
        if (queryParams is not null && queryParams.Any())
        {
            // Each pair becomes one query value.
            foreach (var kvp in queryParams)
            {
                // RestSharp encodes each value when the request is sent.
                request.AddQueryParameter(kvp.Key, kvp.Value);
            }
        }

        // Only a non-null body is attached, so an empty anonymous object still produces {}.
        if (body !=  null)
        {
            // The body is serialized as JSON.
            request.AddJsonBody(body);
        }

        // The request is returned for the caller to send.
        return request;
    }

    /// <summary>
    /// Builds the history filter as an AND group. Both CallTime bounds are exclusive: greater than
    /// start and less than end, in the invariant MM/dd/yyyy HH:mm:ss format.
    /// </summary>
    private CollectionRequest GetHistoryFilteringRequest(
        DateTime start,
        DateTime end,
        long? lotId,
        IEnumerable<FilteringInfo>? columnFilters,
        IEnumerable<SortingInfo>? columnSorts,
        int limit,
        int skip)
    {
        // The time window is always present, so every history query is bounded by it.
        var request = new CollectionRequest
        {
            Filter = new FilterGroupInfo
            {
                Logic = "AND",
                Filters = new List<FilteringInfo>
                {
                    new FilteringInfo { Field = "CallTime", Operator = "gt", Value = start.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) },
                    new FilteringInfo { Field = "CallTime", Operator = "lt", Value = end.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) }
                }
            }
        };

        // The lot condition is added only for a positive id. Null or 0 means all lots.
        if (lotId.HasValue && lotId.Value > 0)
        {
            // The nullable id's text is its number, for example "15".
            request.Filter.Filters.Add(new FilteringInfo { Field = "fkLot", Operator = "eq", Value = lotId.ToString() });
        }

        // Column filters are appended to the same AND group, so they narrow the time window and
        // never widen it.
        if (columnFilters is not null)
        {
            // The caller's filters are added as given.
            request.Filter.Filters.AddRange(columnFilters);
        }

        // Sorts are appended in the caller's order.
        if (columnSorts is not null)
        {
            // They are added to the request's existing Sort list.
            request.Sort.AddRange(columnSorts);
        }

        // Paging comes from GetHistory, which defaults to 20 rows from offset 0.
        request.Limit = limit;
        request.Skip = skip;

        // The finished filter is returned.
        return request;
    }

    /// <summary>
    /// Serializes the field list to a JSON string, so the report body carries JSON text inside its
    /// parameters property.
    /// </summary>
    private string GetHistoryParameters(IEnumerable<Field> fields)
    {
        // The fields are set as DynamicFields of the report parameters.
        return JsonSerializer.Serialize(new HistoryReportParams
        {
            DynamicFields = fields
        });
    }

    /// <summary>
    /// Returns a new active-only filter on each call, so a change one request makes to its filter
    /// does not reach other requests.
    /// </summary>
    private FilterGroupInfo CreateDefaultFilter()
    {
        return new FilterGroupInfo
        {
            Filters = new List<FilteringInfo>
            {
                new FilteringInfo
                {
                    // The value is the string "true", compared with eq.
                    Field = "IsActive",
                    Operator = "eq",
                    Value = "true",
                }
            },
            Logic = "AND",
        };
    }
    
    /// <summary>
    /// Only logs. Callers go on to read Data or flags themselves. It tests only the status code, so
    /// a request that never got a response counts as a failure too.
    /// </summary>
    private void CheckResponse(RestResponse response)
    {
        // The status code alone decides whether anything is logged.
        if (!response.IsSuccessStatusCode)
        {
            // Logs the resource, method, status, description and client error message.
            _logger.LogError(
                "IxroNorClient error. Resource: '{Resource}'. " +
                "Method: {Method}. Status code: {StatusCode}. " +
                "Status description: '{StatusDescription}'. Error message: '{ErrorMessage}'.",
                response.Request?.Resource,
                response.Request?.Method,
                response.StatusCode,
                response.StatusDescription,
                response.ErrorMessage);
        }
    }

    /// <summary>
    /// Logs the same details as CheckResponse and then throws an ApplicationException. The body's
    /// content is never checked.
    /// </summary>
    private void ThrowIfFailed(RestResponse response)
    {
        // The status code alone decides whether to throw.
        if (!response.IsSuccessStatusCode)
        {
            // The log entry matches CheckResponse.
            _logger.LogError(
                "IxroNorClient error. Resource: '{Resource}'. " +
                "Method: {Method}. Status code: {StatusCode}. " +
                "Status description: '{StatusDescription}'. Error message: '{ErrorMessage}'.",
                response.Request?.Resource,
                response.Request?.Method,
                response.StatusCode,
                response.StatusDescription,
                response.ErrorMessage);

            // The exception message repeats the logged details so that a caller catching it sees
            // the same context.
            throw new System.ApplicationException(
                $"IxroNorClient error. " +
                $"Resource: '{response.Request?.Resource}'. " +
                $"Method: {response.Request?.Method}. " +
                $"Status code: {response.StatusCode}. " +
                $"Status description: '{response.StatusDescription}'. " +
                $"Error message: '{response.ErrorMessage}'.");
        }
    }
}
