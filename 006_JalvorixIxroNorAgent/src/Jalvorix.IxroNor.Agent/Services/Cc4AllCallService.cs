/*
 * Runs an agent's call handling on top of a CC4All service: it starts and authenticates the
 * service, then reacts to queue, accept, terminate, reject and incident-saved events from the
 * event aggregator. Queue events fill two maps keyed by session: one counts waiting calls, the
 * other keeps start times until a call is accepted. An accepted call is stored in CallsAccepted
 * and may become _currentCall. Agent actions (hangup, transfer, hold, DTMF) then go to the CC4All
 * service with that call's conversation key and session ID. An incident save for the session ends
 * the cycle by removing the call. StartAsync must run before InitializeAsync so the queue and
 * endpoint load events have subscribers.
 */
using System.Collections.Concurrent;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Models.Extended.V2;
using Jalvorix.IxroNor.Common.Events;
using Jalvorix.IxroNor.Common.Models;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;
using HangUpResult = Jalvorix.IxroNor.CC4All.Models.Enums.HangUpResult;
using CallEndedEvent = Jalvorix.IxroNor.Agent.Model.Events.CallEndedEvent;

namespace Jalvorix.IxroNor.Agent.Services;

public class Cc4AllCallService : ICallService
{
    /// <summary>
    /// Evaluates to "cc4all", the lowercased name of the enum member.
    /// </summary>
    public virtual string CallServiceType => nameof(Common.Models.CCType.CC4All).ToLower();

    /// <summary>
    /// Replaced wholesale whenever a QueuesLoaded event arrives.
    /// </summary>
    private List<QueueData> _queues = new();
    /// <summary>
    /// Replaced wholesale by EndpointsLoaded; MakeOutboundCallAsync uses only the first entry.
    /// </summary>
    private List<EndpointData> _endpoints = new();
    private readonly Cc4AllService _cc4AllService;

    /// <summary>
    /// Session ID to queue start date for calls now waiting; its Count is what CallsInQueueChanged
    /// publishes.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _callsInQueue = new();
    /// <summary>
    /// Session ID to Call for every accepted call not yet closed by a saved incident; duplicate
    /// accept events for one session are rejected against this map.
    /// </summary>
    protected readonly ConcurrentDictionary<string, Call> CallsAccepted = new();
    /// <summary>
    /// Session ID to queue start date, kept after a call leaves the queue so OnCallAccepted can set
    /// Call.Started; entries are removed on accept.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _waitingTime = new();

    protected readonly ITimeProvider _timeProvider;
    protected readonly IEventAggregator _eventAggregator;
    protected readonly ILogger<Cc4AllCallService> _logger;
    protected readonly IApplicationInfoProvider _appInfoProvider;
    private readonly ILocationIncidentWindowStateProvider _locationIncidentWindowStateProvider;
    protected ILoginData? _loginData;

    private SubscriptionToken _onQueuesLoaded = null!;
    private SubscriptionToken _onEndpointsLoaded = null!;
    private SubscriptionToken _callQueued = null!;
    private SubscriptionToken _callTerminated = null!;
    protected SubscriptionToken _callAccepted = null!;
    private SubscriptionToken _callRejected = null!;
    protected SubscriptionToken _changePresenceEvent = null!;
    private SubscriptionToken _cancelWrapUpEvent = null!;
    private SubscriptionToken _queueCallsChangedEvent = null!;
    private SubscriptionToken _incidentSaved = null;
    protected Call? _currentCall;

    /// <summary>
    /// Disposable handle for the CurrentSessionId global log property; disposing it removes the
    /// property from later log events.
    /// </summary>
    private IDisposable _sessionIdLogProperty;
    private Lot? _currentLot;
    private Lane? _currentLane;
    /// <summary>
    /// Guards the check-then-add on CallsAccepted together with the choice of _currentCall in
    /// OnCallAccepted.
    /// </summary>
    private readonly object _lockObject = new object();

    public Cc4AllCallService(
        Cc4AllService cc4AllService,
        ITimeProvider timeProvider,
        IEventAggregator eventAggregator,
        ILogger<Cc4AllCallService> logger,
        IApplicationInfoProvider appInfoProvider,
        ILocationIncidentWindowStateProvider locationIncidentWindowStateProvider
        )
    {
        _cc4AllService = cc4AllService;
        _timeProvider = timeProvider;
        _eventAggregator = eventAggregator;
        _logger = logger;
        _appInfoProvider = appInfoProvider;
        _locationIncidentWindowStateProvider = locationIncidentWindowStateProvider;
    }

    public Lane? CurrentLane => _currentLane;
    
    public Lot? CurrentLot => _currentLot;

    public void SetCurrentLotLane(Lot lot, Lane lane)
    {
        _currentLot = lot;
        _currentLane = lane;
    }

    public Call? CurrentCall => _currentCall;

    /// <summary>
    /// Lets the agent switch among accepted calls; returns false and leaves _currentCall unchanged
    /// when the session was never accepted or was already removed.
    /// </summary>
    public bool SetCurrentCall(string sessionId)
    {
        if (!CallsAccepted.TryGetValue(sessionId, out var call))
        {
            return false;
        }

        _currentCall = call;
        return true;

    }

    public virtual async Task<bool> StartAsync(CallCenterSettings settings)
    {
        _logger.LogInformation("Starting CC4All call service...");

        // With no deployment key the service is not started and no event subscriptions are made.
        if (string.IsNullOrEmpty(settings.Cc4AllDeploymentKey))
        {
            _logger.LogError("CC4All extended deployment key is not setting up");
            return false;
        }

        var result = await _cc4AllService.StartAsync(settings.Cc4AllDeploymentKey);
        // Subscriptions are made whatever StartAsync returned, so a false result still leaves
        // handlers attached until DestroyAsync.
        SubscribeToEvents();

        _logger.LogInformation("CC4All call service started");

        return result;
    }

    public virtual async Task InitializeAsync()
    {
        _logger.LogInformation("Initialize CC4All call service...");

        // Queue and endpoint lists are not returned here; they arrive through QueuesLoaded and
        // EndpointsLoaded, which SubscribeToEvents handles.
        await _cc4AllService.GetQueuesAsync();

        await _cc4AllService.GetEndpointsAsync();

        await _cc4AllService.ChangePresence(Presence.Available, "Available");

        _logger.LogInformation("CC4All call service initialized");
    }

    public virtual async Task<bool> AuthenticateAsync(string accessToken, string azureUserId)
    {
        // Three-state result: null while no outcome has arrived, then set to true or false by
        // whichever event handler runs first.
        bool? result = null;
        // Both subscriptions are made before the authentication request is sent, so an outcome
        // event raised during that call is not missed.
        var authenticated = _eventAggregator.GetEvent<AgentCallCenterAuthenticated>().Subscribe(
            loginData =>
            {
                _loginData = loginData;
                _appInfoProvider.AgentSip = loginData.Sip ?? "";

                // These properties stay on the global log context for every later log event in the
                // process.
                Serilog.Context.GlobalLogContext.PushProperty("AgentSip", _loginData.Sip);
                Serilog.Context.GlobalLogContext.PushProperty("AgentName", _loginData.FullName);
                Serilog.Context.GlobalLogContext.PushProperty("AgentUserName", _loginData.Username);

                _logger.LogInformation("CC4All authentication success {@LoginData}", loginData);
                result = true;
            });

        var authenticationFailed = _eventAggregator.GetEvent<AgentCallCenterAuthenticationFailed>().Subscribe(
            error =>
            {
                // The message box is shown on the UI thread through the dispatcher, because the
                // event may arrive on another thread.
                Application.Current.Dispatcher.Invoke(() =>
                    System.Windows.MessageBox.Show("Unable to authenticate you to the system.\n" +
                                                   "Please try again later or contact your manager for assistance.\n\n" +
                                                   $"Error details: call center authentication failed - {error}\n\n" +
                                                   "Application will be closed.", "Authentication failed",
                        MessageBoxButton.OK, MessageBoxImage.Warning));
                result = false;
            });

        await _cc4AllService.AuthenticateAsync(accessToken, azureUserId);

        // Polls every 500 ms for up to 5 seconds; for example, a success event at 1.2 s is seen at
        // the check after the third delay, about 1.5 s in. With no event by the end, result stays
        // null and the method returns false.
        var wait = _timeProvider.Now;
        while ((_timeProvider.Now - wait).TotalSeconds < 5)
        {
            await Task.Delay(500);
            if (result != null)
            {
                break;
            }
        }

        // Both handlers are removed before returning, so a late outcome event cannot change
        // _loginData or show the dialog afterwards.
        _eventAggregator.GetEvent<AgentCallCenterAuthenticationFailed>().Unsubscribe(authenticationFailed);
        _eventAggregator.GetEvent<AgentCallCenterAuthenticated>().Unsubscribe(authenticated);

        return result ?? false;
    }

    public virtual async Task<bool> ChangePresenceAsync(Presence presence, string notes)
    {
        await _cc4AllService.ChangePresence(presence, notes);
        // Always true once the request finishes; a failure comes back as an exception, not as
        // false.
        return true;
    }

    public virtual async Task GetCurrentPresenceAsync()
    {
        await _cc4AllService.GetCurrentPresenceAsync();
    }

    public virtual Task<bool> IsEventsListenerReadyAsync()
    {
        return Task.FromResult(_cc4AllService.IsConnected);
    }

    public virtual async Task<bool> IsApiAvailableAsync(int waitTimeoutMsec = 30000)
    {
        // Signalled only by a CurrentPresenceLoaded event carrying non-null data, which the
        // presence request below should trigger.
        var _apiAvailabilityWaiter = new ManualResetEvent(false);
        var _onCurrentPresenceLoaded = _eventAggregator.GetEvent<CurrentPresenceLoaded>()
            .Subscribe(presenceData =>
            {
                if (presenceData != null)
                {
                    _apiAvailabilityWaiter.Set();
                }
            });

        try
        {
            _apiAvailabilityWaiter.Reset();

            await GetCurrentPresenceAsync();
            // WaitOne blocks the calling thread for up to waitTimeoutMsec (30 seconds by default);
            // when the signal comes in time, availability also requires the event listener to be
            // connected.
            var isApiAvailable = _apiAvailabilityWaiter.WaitOne(waitTimeoutMsec);
            if (isApiAvailable)
            {
                isApiAvailable = await IsEventsListenerReadyAsync();
            }

            return isApiAvailable ? true : false;
        }
        finally
        {
            // Runs on every path, so the handler is removed and the wait handle is released even
            // after a timeout or an exception.
            _eventAggregator.GetEvent<CurrentPresenceLoaded>().Unsubscribe(_onCurrentPresenceLoaded);
            _apiAvailabilityWaiter.Dispose();
            _apiAvailabilityWaiter = null;
        }
    }

    public virtual async Task<HangUpResult> HangupAsync()
    {
        var convKey = _currentCall?.ConversationKey;
        var sessionId = _currentCall?.SessionId;

        // Without a current call holding both keys, nothing is sent to the service and NoHangUp is
        // returned.
        if (string.IsNullOrEmpty(convKey) || string.IsNullOrEmpty(sessionId))
        {
            return HangUpResult.NoHangUp;
        }

        var result = await _cc4AllService.CloseCall(convKey, sessionId);

        // A CallTerminated event is raised here instead of waiting for the server's;
        // OnCallTerminated then marks the call ended, and its IsCallTerminated check makes a later
        // server event for the same session do nothing.
        if (result == HangUpResult.SessionHangUp || result == HangUpResult.ScenarioHangUp)
        {
            _eventAggregator.GetEvent<CallTerminated>().Publish(new CallInfo
            {
                SessionId = _currentCall?.SessionId,
                MessageDate = _timeProvider.Now.LocalDateTime
                // all other fields will be not filled, because it isn't required in CallTerminated handler
            });
        }

        return result;
    }

    public virtual async Task SendDtmfAsync(string dtmf)
    {
        var convKey = _currentCall?.ConversationKey;
        // An empty DTMF string or no current call sends nothing.
        if (string.IsNullOrEmpty(convKey) || string.IsNullOrEmpty(dtmf))
        {
            return;
        }

        await _cc4AllService.SendDtmfAsync(convKey, dtmf);
    }

    public virtual async Task DestroyAsync()
    {
        _logger.LogInformation("Stopping CC4All call service...");

        // Local call state is cleared before the handlers are removed and the underlying service
        // is destroyed.
        _currentCall = null;
        _callsInQueue.Clear();
        _waitingTime.Clear();
        CallsAccepted.Clear();

        UnsubscribeFromEvents();

        await _cc4AllService.DestroyAsync();

        _logger.LogInformation("CC4All call service stopped");
    }

    public virtual async Task<bool> MakeOutboundCallAsync(string phoneNumber)
    {
        // Requires at least one loaded endpoint, since First throws on an empty list; an endpoint
        // without a SIP URI refuses the call and returns false.
        var endpoint = _endpoints.First();
        if (endpoint.EndpointSipUri == null)
        {
            _logger.LogWarning($"Unable to do outbound call with Endpoint {endpoint.DisplayValue}, EndpointSipUri={endpoint.EndpointSipUri}, Id={endpoint.EndpointId}");
            return false;
        }

        await _cc4AllService.OutboundCall(endpoint.EndpointId, endpoint.EndpointSipUri, phoneNumber);
        return true;
    }

    public virtual async Task<bool> WarmTransferStartAsync(string phoneNumber)
    {
        if (_currentCall == null)
        {
            return false;
        }

        await _cc4AllService.WarmTransferStart(_currentCall.ConversationKey, _currentCall.SessionId, phoneNumber);
        return true;
    }

    public virtual async Task<bool> WarmTransferCancelAsync(string phoneNumber)
    {
        if (_currentCall == null)
        {
            return false;
        }

        await _cc4AllService.WarmTransferCancel(_currentCall.ConversationKey, _currentCall.SessionId, phoneNumber);
        return true;
    }

    /// <summary>
    /// With no current call this still reports success, unlike the transfer methods, which return
    /// false.
    /// </summary>
    public virtual async Task<bool> HoldCallAsync()
    {
        if (_currentCall == null)
        {
            return true;
        }

        await _cc4AllService.HoldCallAsync(_currentCall.ConversationKey, _currentCall.SessionId);
        return true;
    }

    public virtual async Task<bool> ResumeCallAsync()
    {
        if (_currentCall == null)
        {
            return true;
        }

        await _cc4AllService.ResumeCallAsync(_currentCall.ConversationKey, _currentCall.SessionId);
        return true;
    }

    /// <summary>
    /// Returns the conversation key of the transferred call, or null when there was no current call
    /// and nothing was sent.
    /// </summary>
    public virtual async Task<string?> ColdTransferAsync(string phoneNumber)
    {
        if (_currentCall == null)
        {
            return null;
        }

        await _cc4AllService.ColdTransfer(_currentCall.ConversationKey, _currentCall.SessionId, phoneNumber);

        return _currentCall.ConversationKey;
    }

    public virtual async Task<bool> SwitchToCallerDuringWarmTransferAsync()
    {
        if (_currentCall == null)
        {
            return false;
        }

        await _cc4AllService.SwitchToCallerDuringWarmTransfer(_currentCall.ConversationKey, _currentCall.SessionId);
        return true;
    }

    public virtual async Task<bool> SwitchToAgentDuringWarmTransferAsync()
    {
        if (_currentCall == null)
        {
            return false;
        }

        await _cc4AllService.SwitchToAgentDuringWarmTransfer(_currentCall.ConversationKey, _currentCall.SessionId);
        return true;
    }

    public virtual async Task<bool> EjectFromMeetingAsync(string ejectSourceUri)
    {
        if (_currentCall == null)
        {
            return false;
        }

        await _cc4AllService.EjectFromMeeting(_currentCall.ConversationKey, _currentCall.SessionId, ejectSourceUri);
        return true;
    }

    /// <summary>
    /// The requests are sent only while a call is current; true means the request was made, not
    /// that contacts came back.
    /// </summary>
    public virtual async Task<bool> GetContactsAsync(int start = 0, int size = 100, string keyword = "",
        string sortColumn = "Agent")
    {   
        if (_currentCall == null)
        {
            return false;
        }

        await _cc4AllService.GetContactsAsync(start, size, keyword, sortColumn);
        return true;
    }

    public virtual async Task<bool> GetAllContactsAsync(string keyword = "", string sortColumn = "Agent")
    {
        if (_currentCall == null)
        {
            return false;
        }

        await _cc4AllService.GetAllContactsAsync(keyword, sortColumn);
        return true;
    }

    /// <summary>
    /// Finalising a warm transfer is a hangup of the agent's leg; it succeeds unless no hangup was
    /// made.
    /// </summary>
    public virtual async Task<bool> WarmTransferFinalizeAsync()
    {
        var result = await HangupAsync();
        return result != HangUpResult.NoHangUp;
    }

    /// <summary>
    /// This service has no per-agent waiting media, so the list is always empty.
    /// </summary>
    public virtual Task<List<IWaitingCallItem>> GetWaitingMediaByAgentAsync()
    {
        return Task.FromResult(new List<IWaitingCallItem>());
    }

    /// <summary>
    /// Protected so derived services can attach or reattach the call handlers on their own, apart
    /// from the queue, endpoint and presence handlers.
    /// </summary>
    protected void SubscribeToCallEvents()
    {
        _queueCallsChangedEvent = _eventAggregator.GetEvent<QueuesCallsChanged>().Subscribe(OnQueuesCallsChanged);
        _callQueued = _eventAggregator.GetEvent<CallQueued>().Subscribe(OnCallQueued);
        _callTerminated = _eventAggregator.GetEvent<CallTerminated>().Subscribe(OnCallTerminated);
        _callAccepted = _eventAggregator.GetEvent<CallAccepted>().Subscribe(OnCallAccepted);
        _callRejected = _eventAggregator.GetEvent<CallRejected>().Subscribe(OnCallRejected);
        _incidentSaved = _eventAggregator.GetEvent<IncidentSavedEvent>().Subscribe(OnIncidentSaved);
    }

    /// <summary>
    /// A saved incident closes the call for good: the accepted entry goes, the current call is
    /// cleared and the session ID leaves the log context.
    /// </summary>
    private void OnIncidentSaved(Incident incident)
    {
        if (incident.SessionId == null) return;

        CallsAccepted.TryRemove(incident.SessionId, out _);
        _currentCall = null;
        RemoveSessionIdFromLogContext();
    }

    private void OnCallRejected(ICallInfo callSession)
    {
        // Rejecting or ignoring a call re-enables opening the location or incident window that
        // OnCallQueued disabled.
        _locationIncidentWindowStateProvider.IsOpeningEnabled = true;
        _logger.LogInformation("Agent reject or ignore the call {@CallSession}", callSession);
        RemoveSessionIdFromLogContext();
    }

    private void OnCallTerminated(ICallInfo callSession)
    {
        try
        {
            _locationIncidentWindowStateProvider.IsOpeningEnabled = true;
            // A termination is only handled for a session in CallsAccepted; when neither a current
            // call nor that entry exists, the event is ignored.
            if (_currentCall == null && !CallsAccepted.ContainsKey(callSession.SessionId))
            {
                _logger.LogDebug("Call termination skipped. Current call is null and not found in the accepted calls list.");
                return;
            }

            // Reading by indexer throws KeyNotFoundException for an unknown session; the catch
            // below logs it.
            var call = CallsAccepted[callSession.SessionId];
            if (call.IsCallTerminated)
            {
                _logger.LogDebug("Call already terminated. Skip call ending.");
                return;
            }

            // Ended keeps the server's message time, while EndedLocal records the local clock at
            // handling.
            call.Ended = callSession.MessageDate;
            call.EndedLocal = _timeProvider.Now.LocalDateTime;
            call.IsCallTerminated = true;

            // Two events follow: CallEndedEvent carries the finished call, and
            // CurrentCallEndedEvent carries no data.
            _eventAggregator.GetEvent<CallEndedEvent>().Publish(call);
            _logger.LogDebug("CallEndedEvent published.");

            _eventAggregator.GetEvent<CurrentCallEndedEvent>().Publish();
            _logger.LogDebug("WebRTC.CurrentCallEndedEvent published.");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CallTerminated event handling failed.");
        }
    }

    private void OnCallQueued(ICallInfo callSession)
    {
        // While a call is offered, opening the location or incident window is blocked; accept,
        // reject and terminate turn it back on.
        _locationIncidentWindowStateProvider.IsOpeningEnabled = false;
    }

    private void OnQueuesCallsChanged(ICallSession callSession)
    {
        if (callSession.SessionId == null) return;

        // Entering, being added to or being offered from a queue counts as waiting; any other
        // action counts as leaving the queue.
        if (callSession.ConferenceAction is ConferenceStatusAction.Entered or ConferenceStatusAction.AddedToQueue or ConferenceStatusAction.Offering)
        {
            // GetOrAdd keeps the first start date when the same session is reported again, so
            // repeated Offering events neither reset timing nor raise the count.
            _callsInQueue.GetOrAdd(callSession.SessionId, callSession.StartDate);
            _waitingTime.GetOrAdd(callSession.SessionId, callSession.StartDate);
            _eventAggregator.GetEvent<CallsInQueueChanged>().Publish(_callsInQueue.Count);
        }
        else
        {
            // A session that was never counted leaves without publishing, so the count is
            // published only when it really changes; for example, two queued calls publish 2, then
            // 1 when one leaves.
            if (!_callsInQueue.TryRemove(callSession.SessionId, out var removed))
            {
                return;
            }

            _eventAggregator.GetEvent<CallsInQueueChanged>().Publish(_callsInQueue.Count);
        }
    }

    /// <summary>
    /// Declared async void as an event handler, so every exception must be caught inside; the outer
    /// catch logs them.
    /// </summary>
    private async void OnCallAccepted(ICallInfo callSession)
    {
        try
        {
            AddSessionIdToLogContext(callSession);

            _locationIncidentWindowStateProvider.IsOpeningEnabled = true;

            // V2 sessions are looked up by CallId and others by SessionId, matching the key under
            // which their queue start time was stored.
            var callId = callSession.OriginalSource is CallSessionExtendedV2
                ? callSession.CallId
                : callSession.SessionId;

            // If _waitingTime should be empty - it can means V2 session started after queue start and before we start to listen SignalR (agent under activity status)
            // Use MessageDate to calculate total ringing time
            var startDate = _waitingTime.GetValueOrDefault(callId);
            // A missing entry yields DateTime's default value, so MessageDate is used and the
            // ringing time becomes zero.
            if (startDate == default)
            {   
                startDate = callSession.MessageDate;
            }
            // The waiting-time entry is dropped once used, so each call's start time is read only
            // once.
            _waitingTime.TryRemove(callId, out _);

            // ConversationKey and ScenarioId are both set to CallId, which the hold, transfer and
            // hangup requests then pass back to the service.
            var call = new Call
            {
                Started = startDate,
                Accepted = callSession.MessageDate,
                CallerUri = callSession.CallerUri,
                CallerName = callSession.CallerName,
                ConversationKey = callSession.CallId, // scenario id
                SessionId = callSession.SessionId,
                CallCenter = callSession.CallCenterType.ToString().ToLower(),
                ScenarioId = callSession.CallId,
                IsTransferred = callSession.IsTransferred,
            };

            // QueueId comes only from the extended session model, and AgentId with IsV2Cc4All only
            // from its V2 form; other sources leave them unset.
            if (callSession.OriginalSource is CallSessionExtended)
            {
                call.QueueId = ((CallSessionExtended)callSession.OriginalSource).QueueRef;
            }

            if (callSession.OriginalSource is CallSessionExtendedV2)
            {
                call.AgentId = ((CallSessionExtendedV2)callSession.OriginalSource).CurrentAgent?.Id;
                call.IsV2Cc4All = true;
            }

            lock (_lockObject)
            {
                // Check and insert run under the lock, so two accept events for one session cannot
                // both add a call and publish CallStartedEvent.
                if (!CallsAccepted.ContainsKey(callSession.SessionId))
                {
                    CallsAccepted.GetOrAdd(callSession.SessionId, call);
                }
                else
                {
                    _logger.LogWarning("The call will be skipped. Agent already accepted the call {@Call}", call);
                    return;
                }

                // if location or incident window is opened so do not change current call
                _currentCall = _locationIncidentWindowStateProvider.IsOpened ? _currentCall : call;
                _logger.LogInformation("Agent accept the call {@Call}", _currentCall);
            }
            // CallStartedEvent is published even when fetching extra call information throws; that
            // exception then reaches the outer catch and is logged.
            try
            {
                await GetAdditionalCallInfo(call.SessionId);
            }
            finally
            {
                _eventAggregator.GetEvent<CallStartedEvent>().Publish(call);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CallAccepted event handling failed.");

        }
    }

    private void AddSessionIdToLogContext(ICallInfo callSession)
    {
        // A null session changes nothing, so any existing session property is left in place.
        if (callSession == null)
        {
            return;
        }

        // Dispose previous property first. This is used to prevent sessions ID trace into some date after call end.
        if (_sessionIdLogProperty != null)
        {
            _sessionIdLogProperty.Dispose();
            _sessionIdLogProperty = null;
        }

        // Append session ID.
        _sessionIdLogProperty = Serilog.Context.GlobalLogContext.PushProperty("CurrentSessionId", callSession.SessionId);
    }
    
    private void RemoveSessionIdFromLogContext()
    {
        // Dispose previous property. This is used to prevent sessions ID trace into some date after call end.
        if (_sessionIdLogProperty != null)
        {
            _sessionIdLogProperty.Dispose();
            _sessionIdLogProperty = null;
        }
    }

    private void SubscribeToEvents()
    {
        SubscribeToCallEvents();

        // The loaded lists replace the stored ones whole; InitializeAsync starts the loads.
        _onQueuesLoaded = _eventAggregator.GetEvent<QueuesLoaded>()
            .Subscribe(queues => { _queues = queues; });

        _onEndpointsLoaded = _eventAggregator.GetEvent<EndpointsLoaded>()
            .Subscribe(endpoints => { _endpoints = endpoints; });

        // The handler is async, so the publisher does not wait for the presence change; failures
        // are only logged.
        _changePresenceEvent = _eventAggregator.GetEvent<ChangePresenceEvent>()
            .Subscribe(async args =>
            {
                try
                {
                    await _cc4AllService.ChangePresence(args.Presence, args.Notes ?? "");
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Change presence failed.");
                }
            });

        _cancelWrapUpEvent = _eventAggregator.GetEvent<CancelWrapUpEvent>()
            .Subscribe(async () =>
            {
                try
                {
                    // Cancelling wrap-up always returns the agent to Available with the note
                    // "Available".
                    await _cc4AllService.CancelWrapUpAsync(Presence.Available, "Available");
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Cancel wrapup failed.");
                }
            });

        // Like OnIncidentSaved, this removes the accepted call and clears the current call, but it
        // leaves the session log property in place.
        _incidentSaved = _eventAggregator.GetEvent<IncidentSavedEvent>().Subscribe(incident =>
        {
            if (incident.SessionId == null) return;

            CallsAccepted.TryRemove(incident.SessionId, out _);
            _currentCall = null;
        });
    }

    /// <summary>
    /// Extension point run after each accepted call is recorded and before CallStartedEvent is
    /// published; here it does nothing.
    /// </summary>
    protected virtual Task GetAdditionalCallInfo(string sessionId)
    {
        return Task.CompletedTask;
    }

    protected void UnsubscribeFromCallEvents()
    {
        _eventAggregator.GetEvent<CallQueued>().Unsubscribe(_callQueued);
        _eventAggregator.GetEvent<CallTerminated>().Unsubscribe(_callTerminated);
        _eventAggregator.GetEvent<CallAccepted>().Unsubscribe(_callAccepted);
        _eventAggregator.GetEvent<CallRejected>().Unsubscribe(_callRejected);
        _eventAggregator.GetEvent<QueuesCallsChanged>().Unsubscribe(_queueCallsChangedEvent);
    }

    private void UnsubscribeFromEvents()
    {
        // Stored tokens are used to remove exactly the handlers this instance attached; after that
        // the call handlers are removed too.
        _eventAggregator.GetEvent<IncidentSavedEvent>().Unsubscribe(_incidentSaved);
        _eventAggregator.GetEvent<QueuesLoaded>().Unsubscribe(_onQueuesLoaded);
        _eventAggregator.GetEvent<EndpointsLoaded>().Unsubscribe(_onEndpointsLoaded);
        _eventAggregator.GetEvent<ChangePresenceEvent>().Unsubscribe(_changePresenceEvent);
        _eventAggregator.GetEvent<CancelWrapUpEvent>().Unsubscribe(_cancelWrapUpEvent);
        UnsubscribeFromCallEvents();
    }
}
