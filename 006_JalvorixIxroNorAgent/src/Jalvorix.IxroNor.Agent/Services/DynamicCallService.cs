/*
 * Routes every call-center operation to one of three concrete call services and adds failure
 * reporting on top of some of them. The Cc4All service is active from construction until
 * StartAsync runs. StartAsync fetches settings from the call-center client, records the call
 * center type on the info provider, picks the matching service, announces the switch and starts
 * that service. The remaining members forward to whichever service is active when they are called,
 * so callers should run StartAsync before relying on them. Hangup, outbound call, hold, resume and
 * warm-transfer finalize publish aggregator events when they fail, and DTMF goes to the voice bot
 * during a conference call.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Common.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Prism.Events;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.Agent.Services
{
    public class DynamicCallService : ICallService
    {
        private readonly ICallCenterClient _callCenterLiteClient;
        private readonly Cc4AllCallService _cc4AllCallService;
        private readonly IxroNorSipCallService _ixronorSipCallService;
        private readonly Cc4AllExtendedCallService _cc4AllExtendedCallService;
        private readonly IApplicationInfoProvider _infoProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly IVoiceBotService _voiceBotService;
        private readonly ILogger<DynamicCallService> _logger;
        /// <summary>
        /// Every forwarding member reads this field at call time; it holds the Cc4All service until
        /// StartAsync replaces it.
        /// </summary>
        private ICallService _currentCallService;

        /// <summary>
        /// The value follows the active service, so it can change after StartAsync, for example to
        /// the SIP service's lowercase type name.
        /// </summary>
        public string CallServiceType => _currentCallService.CallServiceType;

        public DynamicCallService(ICallCenterClient callCenterLiteClient, Cc4AllCallService cc4AllCallService, IxroNorSipCallService ixronorSipCallService, Cc4AllExtendedCallService cc4AllExtendedCallCallService, IApplicationInfoProvider infoProvider, IEventAggregator eventAggregator, IVoiceBotService voiceBotService, ILogger<DynamicCallService> logger)
        {
            _callCenterLiteClient = callCenterLiteClient;
            _cc4AllCallService = cc4AllCallService;
            _ixronorSipCallService = ixronorSipCallService;
            _cc4AllExtendedCallService = cc4AllExtendedCallCallService;
            _infoProvider = infoProvider;
            _eventAggregator = eventAggregator;
            _currentCallService = _cc4AllCallService;
            _voiceBotService = voiceBotService;
            _logger = logger;
        }

        public Lane CurrentLane => _currentCallService.CurrentLane;
        public Lot CurrentLot => _currentCallService.CurrentLot;
        /// <summary>
        /// Lot and lane are stored in the service that is active at the time, so values set before
        /// StartAsync switches services are not visible through CurrentLot or CurrentLane
        /// afterwards.
        /// </summary>
        public void SetCurrentLotLane(Lot lot, Lane lane) => _currentCallService.SetCurrentLotLane(lot, lane);

        public Call CurrentCall => _currentCallService.CurrentCall;
        public bool SetCurrentCall(string sessionId) => _currentCallService.SetCurrentCall(sessionId);

        /// <summary>
        /// Settings are always fetched from the call-center client, and a null result throws a
        /// plain Exception before any state changes, so the previous service stays active.
        /// </summary>
        public async Task<bool> StartAsync(CallCenterSettings? ccSettings = null)
        {
            var callCenterSettings = await _callCenterLiteClient.GetCallCenterSettings();
            if (callCenterSettings == null)
            {
                throw new Exception("Failed to get call center settings");
            }

            // The type is stored first because the switch below reads it back from the provider.
            _infoProvider.CallCenterType = callCenterSettings.Type;

            // For example, IxroNor_IPT selects the SIP service, Cc4All_Extended selects the
            // extended service, and any other type falls back to the basic Cc4All service.
            _currentCallService = _infoProvider.CallCenterType switch
            {
                CCType.IxroNor_IPT => _ixronorSipCallService,
                CCType.Cc4All_Extended => _cc4AllExtendedCallService,
                _ => _cc4AllCallService
            };

            // Subscribers are notified before the new service starts, so they see the new
            // CallServiceType even if the start below returns false.
            _eventAggregator.GetEvent<CallServiceChanged>().Publish();

            // The fetched settings, not the ccSettings argument, are handed to the chosen service.
            return await _currentCallService.StartAsync(callCenterSettings);
        }

        public Task<bool> AuthenticateAsync(string accessToken, string azureUserId)
        {
            return _currentCallService.AuthenticateAsync(accessToken, azureUserId);
        }

        public Task InitializeAsync()
        {
            return _currentCallService.InitializeAsync();
        }

        public async Task<bool> ChangePresenceAsync(Presence presence, string notes)
        {
            // A failure is only logged here, and the result is returned unchanged.
            var changeStatusResult = await _currentCallService.ChangePresenceAsync(presence, notes);
            if (!changeStatusResult)
            {
                _logger.LogError($"Change presence failed: {presence}, {notes}.");
            }

            return changeStatusResult;
        }

        public Task GetCurrentPresenceAsync() => _currentCallService.GetCurrentPresenceAsync();

        public Task<bool> IsApiAvailableAsync(int waitTimeoutMsec = 30000) =>
            _currentCallService.IsApiAvailableAsync(waitTimeoutMsec);

        public Task<bool> IsEventsListenerReadyAsync() => _currentCallService.IsEventsListenerReadyAsync();

        public Task DestroyAsync() => _currentCallService.DestroyAsync();

        public async Task<HangUpResult> HangupAsync()
        {
            // Any result other than Success is published with its specific HangUpResult so
            // listeners can tell the failure kinds apart.
            var hangupCallResult = await _currentCallService.HangupAsync();
            if (hangupCallResult != HangUpResult.Success)
            {
                _eventAggregator.GetEvent<HangupCallFailedEvent>().Publish(hangupCallResult);
            }

            return hangupCallResult;
        }

        public async Task<bool> MakeOutboundCallAsync(string phoneNumber)
        {
            // On failure the published message includes the dialed number, so listeners can show
            // which call failed.
            var makeOutboundCallResult = await _currentCallService.MakeOutboundCallAsync(phoneNumber);
            if (!makeOutboundCallResult)
            {
                _eventAggregator.GetEvent<CallCenterCommandFailedEvent>()
                    .Publish($"Outbound call to '{phoneNumber}' failed.");
            }

            return makeOutboundCallResult;
        }

        public Task<bool> WarmTransferStartAsync(string phoneNumber) =>
            _currentCallService.WarmTransferStartAsync(phoneNumber);

        public Task SendDtmfAsync(string dtmf)
        {
            // While the voice bot reports a conference call, it takes the DTMF digits instead of
            // the active call service.
            return _voiceBotService.IsConferenceCall ? _voiceBotService.SendDtmfAsync(dtmf) : _currentCallService.SendDtmfAsync(dtmf);
        }

        public async Task<bool> HoldCallAsync()
        {
            // Hold, resume and warm-transfer finalize all report failure the same way, publishing
            // a fixed text on CallCenterCommandFailedEvent.
            var holdCallResult = await _currentCallService.HoldCallAsync();
            if (!holdCallResult)
            {
                _eventAggregator.GetEvent<CallCenterCommandFailedEvent>()
                    .Publish("Hold call failed.");
            }

            return holdCallResult;
        }

        public async Task<bool> ResumeCallAsync()
        {
            var resumeResult = await _currentCallService.ResumeCallAsync();
            if (!resumeResult)
            {
                _eventAggregator.GetEvent<CallCenterCommandFailedEvent>().Publish("Resume call failed.");
            }

            return resumeResult;
        }

        public Task<string> ColdTransferAsync(string phoneNumber) => _currentCallService.ColdTransferAsync(phoneNumber);

        public Task<bool> WarmTransferCancelAsync(string phoneNumber) =>
            _currentCallService.WarmTransferCancelAsync(phoneNumber);

        public Task<bool> SwitchToCallerDuringWarmTransferAsync() =>
            _currentCallService.SwitchToCallerDuringWarmTransferAsync();

        public Task<bool> SwitchToAgentDuringWarmTransferAsync() =>
            _currentCallService.SwitchToAgentDuringWarmTransferAsync();

        public Task<bool> EjectFromMeetingAsync(string ejectSourceUri) =>
            _currentCallService.EjectFromMeetingAsync(ejectSourceUri);

        public Task<bool> GetContactsAsync(int start = 0, int size = 100, string keyword = "", string sortColumn = "Agent") =>
            _currentCallService.GetContactsAsync(start, size, keyword, sortColumn);

        public Task<bool> GetAllContactsAsync(string keyword = "", string sortColumn = "Agent") =>
            _currentCallService.GetAllContactsAsync(keyword, sortColumn);

        public async Task<bool> WarmTransferFinalizeAsync()
        {
            var warmTransferFinalizeResult = await _currentCallService.WarmTransferFinalizeAsync();
            if (!warmTransferFinalizeResult)
            {
                _eventAggregator.GetEvent<CallCenterCommandFailedEvent>().Publish("Warm transfer finalize failed.");
            }

            return warmTransferFinalizeResult;
        }

        public async Task<List<CC4All.Models.Extended.IWaitingCallItem>> GetWaitingMediaByAgentAsync() =>
            await _currentCallService.GetWaitingMediaByAgentAsync();
    }
}
