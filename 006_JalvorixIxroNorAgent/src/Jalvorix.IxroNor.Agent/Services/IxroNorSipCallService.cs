/*
 * Provides the call service for the SIP softphone setup, which follows call state through events
 * on the Prism event aggregator rather than by querying a call-center API. StartAsync checks the
 * settings and subscribes the event handlers. InitializeAsync then starts the softphone with the
 * stored settings, and DestroyAsync clears call state, unsubscribes and destroys the softphone.
 * Queued, accepted, rejected and terminated call events update two concurrent dictionaries keyed
 * by session id, the current call, and whether the location incident window may open. Accepted and
 * terminated calls are republished as call-started and call-ended events. Presence changes are
 * mapped to softphone agent statuses and republished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.Common.Models;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;
using Jalvorix.Utils.Core.Extensions;
using Jalvorix.IxroNor.Common.Events;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Softphone;
using Jalvorix.IxroNor.Agent.Softphone.Messages;
using Prism.Events;
using Microsoft.Extensions.Logging;
using CallEndedEvent = Jalvorix.IxroNor.Agent.Model.Events.CallEndedEvent;

namespace Jalvorix.IxroNor.Agent.Services
{
    public class IxroNorSipCallService : ICallService
    {
        private readonly ITimeProvider _timeProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<IxroNorSipCallService> _logger;
        private readonly IApplicationInfoProvider _appInfoProvider;
        private readonly ILocationIncidentWindowStateProvider _locationIncidentWindowStateProvider;
        private readonly IAppStateService _appStateService;
        private readonly ISoftphoneService _softphoneService;
        private readonly IVoicePlatformClient _voicePlatformClient;
        /// <summary>
        /// Replaced as a whole each time a QueuesLoaded event arrives; the same holds for the
        /// endpoint list below.
        /// </summary>
        private List<QueueData> _queues = new();
        private List<EndpointData> _endpoints = new();
        private ILoginData? _loginData;
        /// <summary>
        /// Maps session id to the queue start date from CallQueued; read when the call is accepted
        /// to fill Started, and removed when the session terminates.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _callsInQueue = new();
        /// <summary>
        /// Maps session id to a lock object so concurrent CallAccepted events for one session run
        /// their check-and-set of _currentCall one at a time; entries are removed on termination.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _callsAccepted = new();
        /// <summary>
        /// Set by the CallAccepted handler, and cleared when that session terminates or when
        /// DestroyAsync runs.
        /// </summary>
        private Call? _currentCall;
        private SubscriptionToken? _onQueuesLoaded;
        private SubscriptionToken? _onEndpointsLoaded;
        private SubscriptionToken? _callQueued;
        private SubscriptionToken? _callTerminated;
        private SubscriptionToken? _callAccepted;
        private SubscriptionToken? _callRejected;
        private SubscriptionToken? _changePresenceEvent;
        /// <summary>
        /// Stored by StartAsync and handed to the softphone in InitializeAsync, so StartAsync has
        /// to succeed first.
        /// </summary>
        private CallCenterSettings? _settings;
        private Lot? _currentLot;
        private Lane? _currentLane;

        /// <summary>
        /// Lowercases the enum name, giving "ixronor_ipt".
        /// </summary>
        public string CallServiceType => CCType.IxroNor_IPT.ToString().ToLower();

        public IxroNorSipCallService(ITimeProvider timeProvider, IEventAggregator eventAggregator, ILogger<IxroNorSipCallService> logger, IApplicationInfoProvider appInfoProvider, ILocationIncidentWindowStateProvider locationIncidentWindowStateProvider, IAppStateService appStateService, ISoftphoneService softphoneService, IVoicePlatformClient voicePlatformClient)
        {
            _timeProvider = timeProvider;
            _eventAggregator = eventAggregator;
            _logger = logger;
            _appInfoProvider = appInfoProvider;
            _locationIncidentWindowStateProvider = locationIncidentWindowStateProvider;
            _appStateService = appStateService;
            _softphoneService = softphoneService;
            _voicePlatformClient = voicePlatformClient;
        }

        /// <summary>
        /// Lot and lane stay null until SetCurrentLotLane runs; SendDtmfAsync needs both to be set.
        /// </summary>
        public Lane CurrentLane => _currentLane;

        public Lot CurrentLot => _currentLot;

        public void SetCurrentLotLane(Lot lot, Lane lane)
        {
            _currentLot = lot;
            _currentLane = lane;
        }

        public Call? CurrentCall => _currentCall;

        /// <summary>
        /// The session id is ignored and true is returned; the current call changes only through
        /// the call events.
        /// </summary>
        public bool SetCurrentCall(string sessionId) => true;

        /// <summary>
        /// Returns false without subscribing when settings are null or when either the softphone
        /// app URL or the SIP WebRTC URL is null or empty.
        /// </summary>
        public Task<bool> StartAsync(CallCenterSettings? settings)
        {
            if (settings == null)
            {
                _logger.LogError("Unable to start IxroNor SIP call service. CallCenterSettings is null.");
                return Task.FromResult(false);
            }

            _settings = settings;

            _logger.LogInformation("Starting IxroNor SIP call service...");

            if (_settings.SoftPhoneAppUrl.IsNullOrEmpty() || _settings.SipServerWebRtcUrl.IsNullOrEmpty())
            {
                _logger.LogError("Unable to start IxroNor SIP call service. SoftPhoneAppUrl or SipServerWebRtcUrl is not set");
                return Task.FromResult(false);
            }

            SubscribeToEvents();

            _logger.LogInformation("IxroNor SIP call service started");

            return Task.FromResult(true);
        }

        public async Task InitializeAsync()
        {
            // Uses the settings stored by StartAsync.
            await _softphoneService.StartAsync(_settings);

            _logger.LogInformation("Initialize IxroNor SIP call service...");
            _logger.LogInformation("IxroNor SIP call service initialized");
        }

        public Task<bool> AuthenticateAsync(string accessToken, string azureUserId)
        {
            // The token and user id are not checked; authentication reports success at once.
            return Task.FromResult(true);
        }

        public Task<bool> ChangePresenceAsync(Presence presence, string notes)
        {
            throw new NotImplementedException();
        }

        public Task<HangUpResult> HangupAsync()
        {
            // Ending the call is requested by publishing an event, and Success is returned
            // whatever its handlers do, so the hangup-failed event in the routing service is not
            // raised for this service.
            _eventAggregator.GetEvent<HangupCallEvent>().Publish();

            return Task.FromResult(HangUpResult.Success);
        }

        public async Task SendDtmfAsync(string dtmf)
        {
            // Sends to the voice platform using the current lot and lane ids; if either is unset,
            // it logs a warning and completes without sending.
            if (CurrentLot != null && CurrentLane != null)
            {
                await _voicePlatformClient.SendDtmfToOngoingCallAsync(CurrentLot.Id, CurrentLane.Id);
            }
            else
            {
                _logger.LogWarning("Unable to send DTMF because location or lane undefined.");
            }
        }

        public async Task DestroyAsync()
        {
            _logger.LogInformation("Stopping IxroNor SIP call service...");

            // Call state is cleared before the handlers are removed, and the softphone is
            // destroyed last.
            _currentCall = null;
            _callsInQueue.Clear();
            _callsAccepted.Clear();

            UnsubscribeFromEvents();

            await _softphoneService.Destroy();

            _logger.LogInformation("IxroNor SIP call service stopped");
        }

        public Task<bool> MakeOutboundCallAsync(string phoneNumber)
        {
            throw new NotImplementedException();
        }

        public Task<bool> WarmTransferStartAsync(string phoneNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each subscription token is kept so UnsubscribeFromEvents can remove exactly these
        /// handlers.
        /// </summary>
        private void SubscribeToEvents()
        {
            _onQueuesLoaded = _eventAggregator
                .GetEvent<QueuesLoaded>()
                .Subscribe(queues =>
                {
                    _queues = queues;
                });

            _onEndpointsLoaded = _eventAggregator
                .GetEvent<EndpointsLoaded>()
                .Subscribe(endpoints =>
                {
                    _endpoints = endpoints;
                });

            _callQueued = _eventAggregator
                .GetEvent<CallQueued>()
                .Subscribe(callSession =>
                {
                    // Events without a session id are ignored. GetOrAdd keeps the first start
                    // date, so a second CallQueued for the same session does not move Started.
                    if (callSession.SessionId == null) return;
                    _callsInQueue.GetOrAdd(callSession.SessionId, callSession.StartDate);

                    // The location incident window cannot open while a call is queued; the
                    // accepted, rejected and terminated handlers turn opening back on.
                    _locationIncidentWindowStateProvider.IsOpeningEnabled = false;
                });

            _callTerminated = _eventAggregator
                .GetEvent<CallTerminated>()
                .Subscribe(callSession =>
                {
                    if (callSession.SessionId == null) return;
                    _locationIncidentWindowStateProvider.IsOpeningEnabled = true;

                    // Both dictionary entries go away for any terminated session, whether or not
                    // it is the current call.
                    _callsInQueue.TryRemove(callSession.SessionId, out _);
                    _callsAccepted.TryRemove(callSession.SessionId, out _);

                    // Only termination of the current call's session fills in end times and
                    // publishes the end events.
                    if (_currentCall == null || _currentCall.SessionId != callSession.SessionId) return;

                    // Ended takes the event's message date, while EndedLocal takes the time
                    // provider's local clock.
                    _currentCall.Ended = callSession.MessageDate;
                    _currentCall.EndedLocal = _timeProvider.Now.LocalDateTime;
                    _currentCall.IsCallTerminated = true;
                    // CallEndedEvent carries the finished call and CurrentCallEndedEvent carries
                    // nothing; the field is cleared only after both are published.
                    _eventAggregator.GetEvent<CallEndedEvent>().Publish(_currentCall);
                    _eventAggregator.GetEvent<CurrentCallEndedEvent>().Publish();
                    _currentCall = null;
                });

            _callAccepted = _eventAggregator
                .GetEvent<CallAccepted>()
                .Subscribe(callSession =>
                {
                    if (callSession.SessionId == null) return;

                    _locationIncidentWindowStateProvider.IsOpeningEnabled = true;

                    // A session that was never queued yields default(DateTime), so the accepted
                    // message date is used instead. In that case Started equals Accepted, for
                    // example both at 10:05 when no queue entry exists.
                    var startDate = _callsInQueue.GetValueOrDefault(callSession.SessionId);
                    if (startDate.Equals(default(DateTime)))
                    {
                        startDate = callSession.MessageDate;
                    }

                    var call = new Call
                    {
                        Started = startDate,
                        Accepted = callSession.MessageDate,
                        CallerUri = callSession.CallerUri,
                        ConversationKey = callSession.CallId,
                        SessionId = callSession.SessionId,
                        CallCenter = callSession.CallCenterType.ToString().ToLower()
                    };

                    // GetOrAdd returns the same lock object for the same session, so a second
                    // CallAccepted for session "abc" waits, sees _currentCall already holding
                    // "abc", and returns without publishing. A call with a different session id
                    // gets its own lock and replaces _currentCall.
                    lock (_callsAccepted.GetOrAdd(callSession.SessionId, new object()))
                    {
                        if (_currentCall != null && _currentCall.SessionId == call.SessionId)
                        {
                            _logger.LogWarning("The call will be skipped. Agent already accepted the call {@Call}", call);
                            return;
                        }

                        _currentCall = call;
                    }

                    _logger.LogInformation("Agent accept the call {@Call}", _currentCall);

                    _eventAggregator.GetEvent<CallStartedEvent>().Publish(_currentCall);
                });

            _callRejected = _eventAggregator
                .GetEvent<CallRejected>()
                .Subscribe(callSession =>
                {
                    // The session is not checked here, and its queue entry stays until a
                    // CallTerminated for it or DestroyAsync.
                    _locationIncidentWindowStateProvider.IsOpeningEnabled = true;

                    _logger.LogInformation("Agent reject or ignore the call {@CallSession}", callSession);
                });

            _changePresenceEvent = _eventAggregator
                .GetEvent<ChangePresenceEvent>()
                .Subscribe(args =>
                {
                    // Available maps to Available and Busy maps to Busy; any other presence gives
                    // null, which is logged, and nothing is published.
                    var status = ToSoftphoneAgentStatus(args.Presence);
                    if (status == null)
                    {
                        _logger.LogWarning("Unable to map presence {Presence} to softphone agent status.", args.Presence);
                        return;
                    }

                    // The same status goes out twice, first as a changed notification and then as
                    // a change request.
                    _eventAggregator.GetEvent<SoftphoneAgentStatusChangedEvent>().Publish(status.Value);
                    _eventAggregator.GetEvent<SoftphoneAgentStatusChangeRequestEvent>().Publish(status.Value);
                });

        }

        private static SoftphoneAgentStatus? ToSoftphoneAgentStatus(Presence presence) => presence switch
        {
            Presence.Available => SoftphoneAgentStatus.Available,
            Presence.Busy => SoftphoneAgentStatus.Busy,
            _ => null
        };

        private void UnsubscribeFromEvents()
        {
            _eventAggregator
                .GetEvent<QueuesLoaded>()
                .Unsubscribe(_onQueuesLoaded);

            _eventAggregator
                .GetEvent<EndpointsLoaded>()
                .Unsubscribe(_onEndpointsLoaded);

            _eventAggregator
                .GetEvent<CallQueued>()
                .Unsubscribe(_callQueued);

            _eventAggregator
                .GetEvent<CallTerminated>()
                .Unsubscribe(_callTerminated);

            _eventAggregator
                .GetEvent<CallAccepted>()
                .Unsubscribe(_callAccepted);

            _eventAggregator
                .GetEvent<CallRejected>()
                .Unsubscribe(_callRejected);

            _eventAggregator
                .GetEvent<ChangePresenceEvent>()
                .Unsubscribe(_changePresenceEvent);
        }

        public Task<bool> HoldCallAsync()
        {
            throw new NotImplementedException();
        }

        public Task<bool> ResumeCallAsync()
        {
            throw new NotImplementedException();
        }

        public Task<string> ColdTransferAsync(string phoneNumber)
        {
            throw new NotImplementedException();
        }

        public Task<bool> WarmTransferCancelAsync(string phoneNumber)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SwitchToCallerDuringWarmTransferAsync()
        {
            throw new NotImplementedException();
        }

        public Task<bool> SwitchToAgentDuringWarmTransferAsync()
        {
            throw new NotImplementedException();
        }

        public Task<bool> EjectFromMeetingAsync(string ejectSourceUri)
        {
            throw new NotImplementedException();
        }

        public Task<bool> GetContactsAsync(int start = 0, int size = 100, string keyword = "", string sortColumn = "Agent")
        {
            throw new NotImplementedException();
        }

        public Task<bool> GetAllContactsAsync(string keyword = "", string sortColumn = "Agent")
        {
            throw new NotImplementedException();
        }

        public Task<bool> WarmTransferFinalizeAsync()
        {
            throw new NotImplementedException();
        }

        public Task GetCurrentPresenceAsync()
        {
            // Publishes an empty PresenceData, so listeners get a presence-loaded event without
            // real presence values.
            _eventAggregator.GetEvent<CurrentPresenceLoaded>().Publish(new PresenceData());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Both readiness checks resolve true at once without contacting anything.
        /// </summary>
        public Task<bool> IsApiAvailableAsync(int waitTimeoutMsec = 30000) => Task.FromResult(true);

        public Task<bool> IsEventsListenerReadyAsync() => Task.FromResult(true);

        /// <summary>
        /// Returns a new empty list on each call.
        /// </summary>
        public Task<List<IWaitingCallItem>> GetWaitingMediaByAgentAsync() =>
            Task.FromResult(new List<IWaitingCallItem>());
    }
}
