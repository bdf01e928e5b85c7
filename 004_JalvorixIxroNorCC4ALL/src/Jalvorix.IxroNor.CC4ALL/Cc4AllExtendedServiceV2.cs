/*
 * Offers the same ICc4AllExtendedService operations as Cc4AllExtendedService over an
 * ICc4AllExtendedClient and ISignalRClient, with a few differences in behaviour. Authentication
 * stores only the deployment key on the client. Contact paging can also stop once the server's
 * reported total has been collected. The incoming call-history page number is lowered by one
 * before it reaches the client. The deployment key is settled by StartAsync, which callers are
 * expected to call first, and is then reused by InitializeAsync and AuthenticateAsync.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All.Client;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Models.Settings;
using Jalvorix.Utils.Core.Extensions;

namespace Jalvorix.IxroNor.CC4All
{
    /// <remarks>
    /// Constructor
    /// </remarks>
    /// <param name="logger">Logger of type <see cref="Cc4AllExtendedServiceV2"/></param>
    public class Cc4AllExtendedServiceV2(
        ICc4AllExtendedClient clientV2,
        ISignalRClient signalR,
        IOptions<Cc4AllSettings> settings,
        ICc4AllExtendedTokenProvider tokenProvider,
        ILogger<Cc4AllExtendedServiceV2> logger) : ICc4AllExtendedService
    {
        private readonly ICc4AllExtendedClient _clientV2 = clientV2;

        private readonly ISignalRClient _signalR = signalR;

        private readonly ICc4AllExtendedTokenProvider _tokenProvider = tokenProvider;
        private readonly ILogger<Cc4AllExtendedServiceV2> _logger = logger;
        /// <summary>
        /// Initialised from the settings override, so a configured override takes priority over the
        /// key passed to StartAsync.
        /// </summary>
        private string? _deploymentKey = settings.Value.DeploymentKeyOverride;
        /// <summary>
        /// Milliseconds SendDtmfAsync waits after every tone.
        /// </summary>
        private readonly int _dtmfToneDelay = settings.Value.DtmfToneDelayMs;

        public Task<bool> StartAsync(string deploymentKey)
        {
            // Only a null or whitespace key is replaced, so the first usable key stays for the
            // lifetime of the instance.
            _deploymentKey = string.IsNullOrWhiteSpace(_deploymentKey) ? deploymentKey : _deploymentKey;

            return Task.FromResult(true);
        }

        public async Task InitializeAsync(string jwtKey, string? userId, string? sip)
        {
            // The SignalR connection is started with the deployment key resolved by StartAsync.
            await _signalR.StartAsync(jwtKey, userId, sip, _deploymentKey);
        }

        public async Task StopAsync()
        {
            await _signalR.StopAsync();
        }

        public async Task<ILoginData?> AuthenticateAsync(string token)
        {
            // A null login result ends authentication early and leaves the client's TenantId
            // untouched.
            var loginData = await _tokenProvider.AuthenticateAsync(token, _deploymentKey);

            if (loginData == null)
            {
                return null; // Authentication failed
            }

            var handler = new JwtSecurityTokenHandler();
            // Parsing throws on a malformed token, so a token the provider accepted must also
            // decode here.
            var jwtToken = handler.ReadJwtToken(token);
            var claim = jwtToken.Claims.SingleOrDefault(c => c.Type == "tid");
            // Only TenantId is written to the client.
            _clientV2.TenantId = _deploymentKey;

            return loginData;
        }

        public async Task<bool> ChangePresenceAsync(Presence presence, string notes)
        {
            return await _clientV2.ChangePresenceAsync(presence, notes);
        }

        public async Task<ExtendedPresenceData?> GetCurrentPresenceAsync()
        {
            return await _clientV2.GetCurrentPresenceAsync();
        }

        public async Task<HangUpResult> HangupAsync(string? queueId, string? sessionId, string scenarioId)
        {
            // CloseCallAsync receives scenarioId alone; queueId and sessionId are not passed on.
            return await _clientV2.CloseCallAsync(scenarioId);
        }

        public async Task SendDtmfAsync(string scenarioId, string dtmf)
        {
            // We will send DTMF tones one by one with a delay
            foreach (var tone in dtmf.ToCharArray())
            {
                // Sends one character per request, so "12#" makes three client calls.
                var result = await _clientV2.SendDtmfAsync(scenarioId, tone.ToString());

                if (!result)
                {
                    // The first refused tone aborts the loop with an exception; earlier tones have
                    // already been sent.
                    throw new Exception("Unable to send DTMF tone");
                }

                // The delay runs after every tone, the final one included.
                await Task.Delay(_dtmfToneDelay);
            }
        }

        public async Task<bool> OutboundCallAsync(string? endpointId, string? queueId, string phoneNumber)
        {
            return await _clientV2.OutboundCallAsync(endpointId, queueId, phoneNumber);
        }

        public async Task<bool> WarmTransferStartAsync(string scenarioId, string? sessionId, string? queueId, string? phoneNumber)
        {
            return await _clientV2.WarmTransferStartAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<bool> WarmTransferCancelAsync(string scenarioId, string? sessionId, string? queueId, string phoneNumber)
        {
            return await _clientV2.WarmTransferCancelAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<bool> SwitchToCallerDuringWarmTransferAsync(string scenarioId, string? sessionId, string? queueId, string phoneNumber)
        {
            return await _clientV2.SwitchToCallerDuringWarmTransferAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<bool> SwitchToAgentDuringWarmTransferAsync(string scenarioId, string? sessionId, string? queueId, string phoneNumber)
        {
            return await _clientV2.SwitchToAgentDuringWarmTransferAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<bool> HoldCallAsync(string scenarioId, string? queueId)
        {
            return await _clientV2.HoldCallAsync(scenarioId, queueId);
        }

        public async Task<bool> ResumeCallAsync(string scenarioId, string? queueId)
        {
            return await _clientV2.ResumeCallAsync(scenarioId, queueId);
        }

        public async Task<bool> ColdTransferAsync(string scenarioId, string? sessionId, string? queueId, string? phoneNumber)
        {
            return await _clientV2.ColdTransferAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<bool> EjectFromMeetingAsync(string scenarioId, string? participantId)
        {
            return await _clientV2.EjectFromMeetingAsync(scenarioId, participantId);
        }

        public async Task<ContactsPageResponse?> GetContactsAsync(string queueId, int start, int size, string keyword = "")
        {
            return await _clientV2.GetContactsAsync(queueId, start, size, keyword);
        }

        public async Task<List<ICC4AllExtendedContact>> GetAllContactsAsync(string queueId, string keyword)
        {
            List<ICC4AllExtendedContact> contacts = [];
            int page = 0;
            bool finished = false;

            while (!finished)
            {
                // Requests pages of 100 by page index (0, 1, 2, …), which is passed as the start
                // argument.
                var result = await GetContactsAsync(queueId, page, 100, keyword);

                // A null or empty page ends the loop even if the reported total has not been
                // reached.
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
                    // Stops once the collected contacts reach the page's Count. With Count 250,
                    // pages give 100, 100 and 50, and the loop ends after the third page without
                    // an extra request. If Count is null the comparison is false and paging
                    // continues until an empty page.
                    if (contacts.Count >= result?.Count)
                    {
                        finished = true;
                    }
                   
                }
            }
            return contacts;
        }

        public async Task<IExtendedEndpointData[]?> GetEndpointsAsync()
        {
            return await _clientV2.GetEndpointsAsync();
        }

        public async Task<CallVariablesResponse?> GetCallVariablesAsync(string sessionId)
        {
            try
            {
                // Returns null for a null sessionId before any request is made.
                if (sessionId == null)
                    return null;

                return await _clientV2.GetCallVariablesAsync(sessionId);
            }
            catch (Exception iex)
            {
                // Client exceptions are logged with the session id and reported as null, the same
                // result as a null sessionId.
                _logger.LogError(iex, $"Get call variables failed. SessionId: {sessionId}");
                return null;
            }
        }

        public async Task<bool> WarmTransferFinalizeAsync(string scenarioId, string? sessionId, string? queueId, string? phoneNumber)
        {
            return await _clientV2.WarmTransferFinalizeAsync(scenarioId, sessionId, queueId, phoneNumber);
        }

        public async Task<CallHistoryResponse?> GetCallHistoryAsync(int pageNumber, int pageSize)
        {
            // Lowers any positive page number by one before the request: 1 becomes 0 and 3 becomes
            // 2, while 0 and negative values pass through unchanged, so 0 and 1 both request page
            // 0.
            if(pageNumber > 0)
                --pageNumber;
            
            return await _clientV2.GetCallHistoryAsync(pageNumber, pageSize);
        }

        public async Task<List<IWaitingCallItem>?> GetWaitingMediaByAgentAsync(string agentId)
        {
            return await _clientV2.GetWaitingMediaByAgentAsync(agentId);
        }
    }
}
