/*
 * Holds a SignalR hub connection that delivers call-center notifications and turns them into
 * call-session updates and Prism events. StartAsync records the user, SIP and tenant values,
 * builds the connection with a token callback and automatic reconnect, registers the
 * socket-connected and ServerNotification callbacks, then connects; StopAsync undoes these steps.
 * When the server reports the socket connected, the client subscribes under its tenant and user
 * keys. Each ServerNotification is routed by its Operation name through the _handlers table to a
 * method that deserializes the payload and either calls CallSessionHelper or publishes an event.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Helpers;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Models.Settings;
using Jalvorix.IxroNor.Common.Models;
using CallSession = Jalvorix.IxroNor.CC4All.Models.CallSession;

namespace Jalvorix.IxroNor.CC4All.Client.Implementation
{
    public class SignalRClient : ISignalRClient
    {
        private readonly CallSessionHelper _callSessionHelper;
        private readonly IEventAggregator _eventAggregator;
        private readonly ITimeProvider _time;
        private readonly ILogger<SignalRClient> _logger;
        private readonly string _url;
        private readonly ICc4AllExtendedTokenProvider _tokenProvider;
        /// <summary>
        /// Holds the handles returned by HubConnection.On; disposing them removes the callbacks,
        /// and the list is emptied afterwards.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new();
        /// <summary>
        /// Maps a parsed Operation to its handler; only the four operations added in
        /// PopulateHandlers are dispatched, and everything else is logged at trace level and
        /// dropped.
        /// </summary>
        private readonly Dictionary<EventOperation, Action<string>> _handlers = new();
        private HubConnection? _connection;
        /// <summary>
        /// These three stay empty until StartAsync sets them, and they are then read by the
        /// subscribe calls and the handlers.
        /// </summary>
        private string _userId = "";
        private string _sip = "";
        private string _tenantId = "";

        public SignalRClient(
            IOptions<Cc4AllSettings> settings,
            CallSessionHelper callSessionHelper,
            IEventAggregator eventAggregator,
            ITimeProvider time,
            ILogger<SignalRClient> logger,
            ICc4AllExtendedTokenProvider tokenProvider)
        {
            _callSessionHelper = callSessionHelper;
            _eventAggregator = eventAggregator;
            _time = time;
            _logger = logger;
            _url = settings.Value.SignalRUrl!;
            _tokenProvider = tokenProvider;
            // Dictionary.Add throws on a duplicate key, so the table is filled once, here in the
            // constructor.
            PopulateHandlers();
        }

        private void PopulateHandlers()
        {
            _handlers.Add(EventOperation.CallSessionStateChanged, OnCallSessionStateChanged);
            _handlers.Add(EventOperation.InternalPresenceChanged, OnInternalPresenceChanged);
            _handlers.Add(EventOperation.WaitingMediaChange, OnWaitingMediaChanged);
            _handlers.Add(EventOperation.OnHoldStatusChanged, OnHoldStatusChanged);
        }

        public bool IsConnected => _connection?.State == HubConnectionState.Connected;

        public async Task StartAsync(string token, string userId, string sip, string tenantId)
        {
            _userId = userId;
            _sip = sip;
            _tenantId = tenantId;
            // Set before connecting, so the helper is in agent mode before any notification can
            // reach it.
            _callSessionHelper.CallCenterType = CCType.Agent;

            // AccessTokenProvider is invoked when the connection negotiates, including reconnects,
            // so a token the provider has renewed is picked up without rebuilding the connection.
            _connection = new HubConnectionBuilder()
                .WithUrl(_url!, options => { options.AccessTokenProvider = async () => { return await _tokenProvider.GetTokenAsync(); }; })
                .WithAutomaticReconnect(new RetryPolicy())
                .Build();

            // After an automatic reconnect, subscribers are told through
            // CallCenterReconnectedEvent so they can refresh their state.
            _connection.Reconnected += OnConnectionReconnected;

            // Callbacks are registered before StartAsync so that a SocketConnected message sent
            // right after connecting is handled.
            SubscribeToEvents();

            await _connection.StartAsync();
            _logger.LogInformation("SignalR CC4All client started on {Url}", _url);
        }

        public async Task StopAsync()
        {
            if (_connection != null)
            {
                // Unsubscribing the user key must happen before StopAsync, because SendAsync needs
                // a live connection.
                await _connection.SendAsync(NotificationHubOperations.UnSubscribeToNotificationHub.ToString(), _userId);
                await _connection.StopAsync();
                await _connection.DisposeAsync();
            }

            // Runs even when no connection was built; an empty list makes it a no-op.
            UnsubscribeFromEvents();
            _logger.LogInformation("SignalR CC4All client stopped");
        }

        private Task OnConnectionReconnected(string? arg)
        {
            _logger.LogWarning("SignalR connection reconnected.");
            _eventAggregator.GetEvent<CallCenterReconnectedEvent>().Publish();
            return Task.CompletedTask;
        }

        private void SubscribeToEvents()
        {
            _subscriptions.Add(Subscribe<string>(EventOperationNames.SocketConnected, OnMySocketConnected));
            _subscriptions.Add(Subscribe<ServerNotificationResponse>("ServerNotification", OnServerNotification));
        }

        private IDisposable Subscribe<T>(string methodName, Action<T> handler)
        {
            // Both overloads dereference _connection, so they work only after StartAsync has built
            // it.
            return _connection!.On<T>(methodName, handler);
        }

        /// <summary>
        /// The Task-returning overload lets OnMySocketConnected await its SendAsync calls inside
        /// the callback.
        /// </summary>
        private IDisposable Subscribe<T>(string methodName, Func<T, Task> handler)
        {
            return _connection!.On<T>(methodName, handler);
        }

        private void UnsubscribeFromEvents()
        {
            foreach (IDisposable subscription in _subscriptions)
            {
                subscription.Dispose();
            }

            _subscriptions.Clear();
        }

        private async Task OnMySocketConnected(string response)
        {
            // Subscribes first under a key built from the tenant id with a tenantId- prefix, then
            // under the plain user id.
            await _connection!.SendAsync(NotificationHubOperations.SubscribeToNotificationHub.ToString(), $"tenantId-{_tenantId}");
            await _connection.SendAsync(NotificationHubOperations.SubscribeToNotificationHub.ToString(), _userId);

            _logger.LogInformation("SignalR CC4All extended client connected with session {SignalRSession}", response);
        }

        private void OnServerNotification(ServerNotificationResponse response)
        {
            // For example, Operation "WaitingMediaChange" parses to
            // EventOperation.WaitingMediaChange and runs OnWaitingMediaChanged, while an unknown
            // name or an operation with no entry only reaches the trace log.
            if (!Enum.TryParse(response.Operation, out EventOperation operation) || !_handlers.ContainsKey(operation))
            {
                _logger.LogTrace("Unhandled socket event: {Operation} {Data}", operation, response.RequestData);
                return;
            }

            // The payload is passed on as its ToString text, or as empty text when RequestData is
            // null; each handler deserializes it itself.
            _handlers[operation](response.RequestData?.ToString() ?? string.Empty);
        }

        private void OnSignedOtherBrowser(string response)
        {
            _logger.LogDebug("{Response}", response);
        }

        /// <summary>
        /// Log-only handlers such as this one deserialize the payload just to log it and change no
        /// state.
        /// </summary>
        private void OnActiveMediaChanged(string data)
        {
            ActiveMediaChangeNotification? notification = Deserialize<ActiveMediaChangeNotification>(data);
            _logger.LogDebug("Active media changed: {@ActiveMedia}", notification);
        }

        private void OnCallAnsweredTooLate(string data)
        {
            _logger.LogDebug("Call answered to late: {Data}", data);
        }

        private void OnCallSessionStateChanged(string data)
        {
            // Deserialize returns null only for a literal JSON null; malformed text throws
            // instead.
            CallSessionExtended? callSession = JsonSerializer.Deserialize<CallSessionExtended>(data);

            if (callSession == null)
            {
                _logger.LogWarning("Empty call session. Do nothing");
                return;
            }

            // The scope tags every log entry in this method with the session id until it returns.
            using var _ = _logger.BeginScope("{CallId}", callSession.SessionId);
            _logger.LogDebug("Call session state changed: {@CallSession}", callSession);

            // The third argument is false for full session updates here and true for the partial
            // session built in OnHoldStatusChanged.
            _callSessionHelper.ProcessCall(callSession, _sip, false);
        }

        private void OnNotifyQueueUserMembershipChange(string data)
        {
            _logger.LogDebug("Queue user membership changed: {QueueUserMembershipChange}", data);
        }

        private void OnNotifyQueueUserMembershipRemove(string data)
        {
            _logger.LogDebug("Queue user membership removed: {QueueUserMemberShipRemove}", data);
        }

        private void OnInternalPresenceChanged(string data)
        {
            InternalPresenceChangedNotification? notification = Deserialize<InternalPresenceChangedNotification>(data);
            _logger.LogInformation("Internal presence changed: {@InternalPresence}", notification);

            if (notification != null)
            {
                // The payload must carry Presence; only its Availability and Activity are copied
                // into the published PresenceData.
                _eventAggregator.GetEvent<PresenceChanged>().Publish(new PresenceData
                {
                    Availability = notification.Presence!.Availability,
                    Activity = notification.Presence.Activity
                });
            }
        }

        private void OnUpdatedPresenceState(string data)
        {
            PresenceDtoExtended? presence = Deserialize<PresenceDtoExtended>(data);
            _logger.LogDebug("Update presence state: {@Presence}", presence);
        }

        private void OnInitializeWrapUp(string data)
        {
            WrapUpStatus? wrapUpStatus = Deserialize<WrapUpStatus>(data);
            _logger.LogDebug("Active media changed: {WrapUpStatus}", wrapUpStatus);
        }

        private void OnStopWrapUp(string data)
        {
            WrapUpTimerFinished? wrapUpTimerFinished = Deserialize<WrapUpTimerFinished>(data);
            _logger.LogDebug("WrapUp stop by Timer: {WrapUpTimerFinished}", wrapUpTimerFinished);
        }

        private void OnWaitingMediaChanged(string data)
        {
            WaitingMediaChangeNotification? waitingMediaChange = Deserialize<WaitingMediaChangeNotification>(data);

            if (waitingMediaChange == null)
            {
                return;
            }

            using var _ = _logger.BeginScope("{CallId}", waitingMediaChange.WaitingMedia.SessionId);
            _logger.LogDebug("Waiting media changed: {@WaitingMedia}", waitingMediaChange);

            WaitingMediaChanged waitingMedia = waitingMediaChange.WaitingMedia;

            // StartDate is the local arrival time from _time, not a value from the payload.
            // ChangeType "Removed" maps to RemovedFromQueue, and any other value, including null,
            // maps to AddedToQueue.
            _callSessionHelper.SendCallQueueUpdate(new CallSession
            {
                SessionId = waitingMedia.SessionId,
                StartDate = _time.Now.LocalDateTime,
                ConferenceAction = waitingMediaChange.ChangeType == MediaOperation.Removed.ToString()
                    ? ConferenceStatusAction.RemovedFromQueue
                    : ConferenceStatusAction.AddedToQueue
            });
        }

        private void OnHoldStatusChanged(string data)
        {
            HoldStatusChangedNotification? holdStatus = Deserialize<HoldStatusChangedNotification>(data);

            if (holdStatus == null)
            {
                _logger.LogDebug("Empty hold status. Do nothing");
                return;
            }

            _logger.LogDebug("Hold status changed: {@HoldStatus}", holdStatus);

            // Builds a partial session with only the action, tenant, agent and SIP filled in.
            // Status true maps to PlacedOnHold and false to RemovedFromHold.
            _callSessionHelper.ProcessCall(new CallSessionExtended
            {
                ConferenceAction = holdStatus.Status ? ConferenceStatusAction.PlacedOnHold : ConferenceStatusAction.RemovedFromHold,
                TenantId = holdStatus.TenantId,
                AgentRef = holdStatus.AgentUserId,
                PrimaryAgentSip = _sip
            }, _sip, true);
        }

        /// <summary>
        /// Uses default serializer options, so property names must match case exactly, and
        /// malformed JSON throws JsonException to the caller.
        /// </summary>
        private T? Deserialize<T>(string data)
        {
            T? notification = JsonSerializer.Deserialize<T>(data);
            return notification;
        }
    }
}
