/*
 * Wraps an ICc4AllExtendedClient and an ISignalRClient behind ICc4AllExtendedService, mostly
 * passing each call-control, presence and contact request straight to the client. State shared
 * across calls lives in _deploymentKey, which StartAsync settles, and in the identity properties
 * that AuthenticateAsync writes onto the client. Callers are expected to call StartAsync first,
 * because InitializeAsync and AuthenticateAsync both pass _deploymentKey on. On top of the
 * pass-throughs, the class adds tone-by-tone DTMF sending with a configured pause, a loop that
 * pages through every contact, and error logging for call variables.
 */
using Jalvorix.IxroNor.CC4All.Client;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Models.Settings;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.Utils.Core.Extensions;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;

namespace Jalvorix.IxroNor.CC4All
{
    /// <remarks>
    /// Constructor
    /// </remarks>
    /// <param name="logger">Logger of type <see cref="Cc4AllExtendedService"/></param>
    public class Cc4AllExtendedService(
        ICc4AllExtendedClient client, 
        ISignalRClient signalR,
        IOptions<Cc4AllSettings> settings,
        ICc4AllExtendedTokenProvider tokenProvider,
        ILogger<Cc4AllExtendedService> logger) : ICc4AllExtendedService
    {
        private readonly ICc4AllExtendedClient _client = client;
        
        private readonly ISignalRClient _signalR = signalR;
        
        private readonly ICc4AllExtendedTokenProvider _tokenProvider = tokenProvider;
        private readonly ILogger<Cc4AllExtendedService> _logger = logger;
        /// <summary>
        /// Starts as the settings override, so a configured override wins over anything later
        /// passed to StartAsync; it is not readonly because StartAsync may replace it.
        /// </summary>
        private string? _deploymentKey = settings.Value.DeploymentKeyOverride;
        /// <summary>
        /// Pause in milliseconds that SendDtmfAsync waits after each tone.
        /// </summary>
        private readonly int _dtmfToneDelay = settings.Value.DtmfToneDelayMs;

        public Task<bool> StartAsync(string deploymentKey)
        {
            // The argument is used only when the override is null or whitespace. Once a usable key
            // is stored, later calls keep it: StartAsync("A") then StartAsync("B") leaves "A".
            _deploymentKey = string.IsNullOrWhiteSpace(_deploymentKey) ? deploymentKey : _deploymentKey;

            return Task.FromResult(true);
        }

        public async Task InitializeAsync(string jwtKey, string? userId, string? sip)
        {
            // The SignalR connection is opened with the same deployment key used for
            // authentication, so this should follow StartAsync.
            await _signalR.StartAsync(jwtKey, userId, sip, _deploymentKey);
        }

        public async Task StopAsync()
        {
            await _signalR.StopAsync();
        }

        public async Task<ILoginData?> AuthenticateAsync(string token)
        {
            // A null result from the token provider means authentication failed. In that case the
            // method returns before any client property is changed.
            var loginData = await _tokenProvider.AuthenticateAsync(token, _deploymentKey);

            if (loginData == null)
            {
                return null; // Authentication failed
            }

            var handler = new JwtSecurityTokenHandler();
            // Decodes the token to read its claims. A malformed token throws here, even after the
            // provider accepted it.
            var jwtToken = handler.ReadJwtToken(token);
            // SingleOrDefault throws if the token carries more than one "tid" claim.
            var claim = jwtToken.Claims.SingleOrDefault(c => c.Type == "tid");
            // Without a "tid" claim, AzureTenantId becomes an empty string rather than null. The
            // same fallback applies to Sip and UserId below.
            _client.AzureTenantId = claim?.Value ?? string.Empty;
            _client.SipAddress = loginData.Sip ?? string.Empty;
            _client.UserId = loginData.UserId ?? string.Empty;

            // Store the deployment key in the client for this session
            _client.TenantId = _deploymentKey;

            return loginData;
        }

        public async Task<bool> ChangePresenceAsync(Presence presence, string notes)
        {
            return await _client.ChangePresenceAsync(presence, notes);
        }

        public async Task<ExtendedPresenceData?> GetCurrentPresenceAsync()
        {
            return await _client.GetCurrentPresenceAsync();
        }

        public async Task<HangUpResult> HangupAsync(string? queueId, string? sessionId, string scenarioId)
        {
            // Only scenarioId reaches CloseCallAsync; queueId and sessionId are not forwarded.
            return await _client.CloseCallAsync(scenarioId);
        }

        public async Task SendDtmfAsync(string scenarioId, string dtmf)
        {
            // We will send DTMF tones one by one with a delay
            foreach (var tone in dtmf.ToCharArray())
            {
                // Each character is sent as its own request. For "12#" that is three calls to
                // SendDtmfAsync, each followed by a pause, and an empty string sends nothing.
                var result = await _client.SendDtmfAsync(scenarioId, tone.ToString());

                if (!result)
                {
                    // Stops at the first refused tone. Tones already sent are not undone, so for
                    // "123" a failure on "2" leaves "1" delivered.
                    throw new Exception("Unable to send DTMF tone");
                }

                // The pause also follows the last tone, so the method takes at least one delay per
                // character.
                await Task.Delay(_dtmfToneDelay);
            }
        }

        public async Task<bool> OutboundCallAsync(string? endpointId, string? queueId, string phoneNumber)
        {
            return await _client.OutboundCallAsync(endpointId, queueId, phoneNumber);
        }

        public async Task<bool> WarmTransferStartAsync(string scenarioId, string? sessionId, string? queueId, string? phoneNumber)
        {
            return await _client.WarmTransferStartAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<bool> WarmTransferCancelAsync(string scenarioId, string? sessionId, string? queueId, string phoneNumber)
        {
            return await _client.WarmTransferCancelAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<bool> SwitchToCallerDuringWarmTransferAsync(string scenarioId, string? sessionId, string? queueId, string phoneNumber)
        {
            return await _client.SwitchToCallerDuringWarmTransferAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<bool> SwitchToAgentDuringWarmTransferAsync(string scenarioId, string? sessionId, string? queueId, string phoneNumber)
        {
            return await _client.SwitchToAgentDuringWarmTransferAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<bool> HoldCallAsync(string scenarioId, string? queueId)
        {
            return await _client.HoldCallAsync(scenarioId, queueId);
        }

        public async Task<bool> ResumeCallAsync(string scenarioId, string? queueId)
        {
            return await _client.ResumeCallAsync(scenarioId, queueId);
        }

        public async Task<bool> ColdTransferAsync(string scenarioId, string? sessionId, string? queueId, string? phoneNumber)
        {
            return await _client.ColdTransferAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<bool> EjectFromMeetingAsync(string scenarioId, string? participantId)
        {
            return await _client.EjectFromMeetingAsync(scenarioId, participantId);
        }

        public async Task<ContactsPageResponse?> GetContactsAsync(string queueId, int start, int size, string keyword = "")
        {
            return await _client.GetContactsAsync(queueId, start, size, keyword);
        }

        public async Task<List<ICC4AllExtendedContact>> GetAllContactsAsync(string queueId, string keyword)
        {
            // Gathers every contact by requesting pages of 100 until a page comes back null or
            // empty. For example, 250 contacts arrive as 100, 100 and 50, and a fourth, empty
            // request ends the loop.
            List<ICC4AllExtendedContact> contacts = [];
            int page = 0;
            bool finished = false;

            while (!finished)
            {
                // The page index, not an item offset, is passed as the start argument: 0, 1, 2,
                // and so on.
                var result = await GetContactsAsync(queueId, page, 100, keyword);

                if (result == null || result.ResultList.IsNullOrEmpty())
                {
                    // No more contacts to retrieve
                    finished = true;
                }
                else
                {
                    if (result?.ResultList != null)
                    {
                        contacts.AddRange(result.ResultList);
                    }

                    // We have retrieved contacts, continue to the next page
                    page++;
                }
            }
            return contacts;
        }

        public async Task<IExtendedEndpointData[]?> GetEndpointsAsync()
        {
            return await _client.GetEndpointsAsync();
        }

        public async Task<CallVariablesResponse?> GetCallVariablesAsync(string sessionId)
        {
            try
            {
                // A null sessionId returns null without calling the client.
                if (sessionId == null)
                    return null;

                return await _client.GetCallVariablesAsync(sessionId);
            }
            catch (Exception iex)
            {
                // Any exception from the client is logged and turned into null, so callers see the
                // same null for a failure as for a missing session id.
                _logger.LogError(iex, $"Get call variables failed. SessionId: {sessionId}");
                return null;
            }
        }

        public async Task<bool> WarmTransferFinalizeAsync(string scenarioId, string? sessionId, string? queueId, string? phoneNumber)
        {
            return await _client.WarmTransferFinalizeAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<CallHistoryResponse?> GetCallHistoryAsync(int pageNumber, int pageSize)
        {
            return await _client.GetCallHistoryAsync(pageNumber, pageSize);
        }

        public async Task<List<IWaitingCallItem>?> GetWaitingMediaByAgentAsync(string agentId)
        {
            return await _client.GetWaitingMediaByAgentAsync(agentId);
        }
    }
}
