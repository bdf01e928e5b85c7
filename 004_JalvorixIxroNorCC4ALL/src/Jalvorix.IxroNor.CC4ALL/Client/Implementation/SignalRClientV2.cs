/*
 * Keeps a SignalR hub connection to the call-center notification service and turns the
 * notifications it pushes into local call and presence updates. StartAsync stores the user, SIP
 * address and tenant, builds the connection, registers a listener for every constant in
 * EventOperationNames, records two subscription rooms and then starts the connection. Each
 * notification name is parsed into EventOperationV2 and dispatched through the _handlers table,
 * which deserializes the JSON text and forwards it to CallSessionHelper or publishes an event on
 * the aggregator. The _joinedRooms list is shared by joining, leaving and the socket-connected
 * listener that resubscribes to the recorded rooms.
 */
#nullable enable

using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Options;
using Prism.Events;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Helpers;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Models.Extended.V2;
using Jalvorix.IxroNor.CC4All.Models.Settings;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Common.Models;

namespace Jalvorix.IxroNor.CC4All.Client.Implementation;

/// <summary>
/// This class is used to connect to the CC4All SignalR hub.
/// This version adds support for CallSessionExtendedV2 and WaitingMediaChangeNotificationV2
/// without modifying existing workflows.
/// </summary>
public class SignalRClientV2 : ISignalRClient
{
    private readonly IOptions<Cc4AllSettings> _settings;
    private readonly ILogger<SignalRClientV2> _logger;
    private readonly ICc4AllExtendedTokenProvider _tokenProvider;
    private readonly IEventAggregator _eventAggregator;
    private readonly CallSessionHelper _callSessionHelper;
    private readonly ITimeProvider _time;

    private readonly string _url;
    private string _userId = "";
    private string _sip = "";
    private string _tenantId = "";
    private HubConnection? _connection;
    /// <summary>
    /// Rooms this client wants to be subscribed to, kept without duplicates and replayed whenever
    /// the server reports the socket as connected.
    /// </summary>
    private IList<string> _joinedRooms;

    /// <summary>
    /// Maps each handled operation to its handler; it is filled once in the constructor, and any
    /// operation missing from it is only trace-logged.
    /// </summary>
    private readonly Dictionary<EventOperationV2, Action<string>> _handlers = new();

    public SignalRClientV2(
        IOptions<Cc4AllSettings> settings,
        ILogger<SignalRClientV2> logger,
        ICc4AllExtendedTokenProvider tokenProvider,
        IEventAggregator eventAggregator, 
        CallSessionHelper callSessionHelper,
        ITimeProvider time)
    {
        _settings = settings;
        _logger = logger;
        _joinedRooms = new List<string>();
        _tokenProvider = tokenProvider;
        _eventAggregator = eventAggregator;
        _callSessionHelper = callSessionHelper;
        _time = time;

        _url = settings.Value.SignalRUrl;

        PopulateHandlers();
    }

    /// <summary>
    /// Registers the four handled operations; Dictionary.Add throws on a repeated key, so each
    /// operation may appear only once.
    /// </summary>
    private void PopulateHandlers()
    {
        _handlers.Add(EventOperationV2.CallSessionStateChanged, OnCallSessionStateChanged);
        _handlers.Add(EventOperationV2.InternalPresenceChanged, OnInternalPresenceChanged);
        _handlers.Add(EventOperationV2.WaitingCallChanged, OnWaitingMediaChanged);
        _handlers.Add(EventOperationV2.OnHoldStatusChanged, OnHoldStatusChanged);
    }

    /// <summary>
    /// Matches JSON property names case-insensitively; it returns null for a JSON null payload and
    /// throws JsonException for malformed text, which none of these handlers catch.
    /// </summary>
    private T? Deserialize<T>(string data)
        => JsonSerializer.Deserialize<T>(data, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

    private void OnCallSessionStateChanged(string data)
    {
        CallSessionExtendedV2? callSession = Deserialize<CallSessionExtendedV2>(data);
        if (callSession == null)
        {
            _logger.LogWarning("Empty call session. Do nothing");
            return;
        }

        using (_logger.BeginScope("{CallId}", callSession.SessionId))
        {
            _logger.LogDebug("Call session state changed: {@CallSession}", callSession);
            // Passes the session as received with checkAgent false, unlike the hold handler, which
            // builds a partial session and passes true.
            _callSessionHelper.ProcessCall(callSession, _sip, checkAgent: false);
        }
    }

    private void OnInternalPresenceChanged(string data)
    {
        var presenceData = Deserialize<InternalPresenceChangedNotificationV2>(data);
        // Logs before the null check, so an empty payload is still logged but publishes nothing.
        _logger.LogInformation("Internal presence changed: {@InternalPresence}", presenceData);

        if (presenceData is not null)
        {
            // Availability and Activity become null when the payload has no Presence object.
            _eventAggregator.GetEvent<PresenceChanged>().Publish(new PresenceData
            {
                Availability = presenceData.Presence?.Availability,
                Activity = presenceData.Presence?.Activity
            });
        }
    }

    private void OnWaitingMediaChanged(string data)
    {
        var waitingMedia = Deserialize<WaitingMediaChangeNotificationV2>(data);
        // A null payload is dropped without any log entry.
        if (waitingMedia == null) return;

        using (_logger.BeginScope("{CallId}", waitingMedia.SessionId))
        {
            _logger.LogDebug("Waiting media changed: {@WaitingMedia}", waitingMedia);

            // StartDate is the local receipt time, not a server value. ChangeType is compared as
            // an integer: only 2 (MediaOperation.Removed) maps to Terminated, while 0, 1 or any
            // other number maps to Offering.
            _callSessionHelper.SendCallQueueUpdate(new CallSession
            {
                SessionId = waitingMedia.SessionId,
                StartDate = _time.Now.LocalDateTime,
                ConferenceAction = waitingMedia.ChangeType == (int)MediaOperation.Removed
                    ? ConferenceStatusAction.Terminated
                    : ConferenceStatusAction.Offering
            });
        }
    }

    private void OnHoldStatusChanged(string data)
    {
        var holdStatus = Deserialize<HoldStatusChangedNotification>(data);
        if (holdStatus == null)
        {
            _logger.LogDebug("Empty hold status. Do nothing");
            return;
        }

        _logger.LogDebug("Hold status changed: {@HoldStatus}", holdStatus);

        // The session built here has no SessionId and carries only the hold state, tenant, agent
        // reference and this client's SIP. A Status of true gives OnHold and false gives Resumed.
        _callSessionHelper.ProcessCall(
            new CallSessionExtended
            {
                ConferenceAction = holdStatus.Status
                    ? ConferenceStatusAction.OnHold
                    : ConferenceStatusAction.Resumed,
                TenantId = holdStatus.TenantId,
                AgentRef = holdStatus.AgentUserId,
                PrimaryAgentSip = _sip
            },
            _sip,
            checkAgent: true);
    }

    /// <summary>
    /// False before StartAsync has run, because _connection is still null.
    /// </summary>
    public bool IsConnected => _connection?.State == HubConnectionState.Connected;

    private void InitConnection()
    {
        try
        {
            // Automatic reconnection follows RetryPolicy, which never gives up.
            _connection = new HubConnectionBuilder()
                .WithUrl(_url, options =>
                {
                    // The token is fetched again each time SignalR needs one, including on
                    // reconnect attempts.
                    options.AccessTokenProvider = async () => await _tokenProvider.GetTokenAsync();
                })
                .WithAutomaticReconnect(new RetryPolicy())
                .Build();

            _connection.Reconnected += OnConnectionReconnected;
        }
        catch (Exception ex)
        {
            // Failures are logged but not rethrown, so StartAsync carries on with whatever
            // _connection holds.
            _logger.LogError("InitConnection failed, ex:{ex}", ex.Message);
        }
    }

    private Task OnConnectionReconnected(string? arg)
    {
        _logger.LogWarning("SignalRV2 connection reconnected.");
        // Other components learn of the reconnection through CallCenterReconnectedEvent; this
        // handler does not rejoin rooms.
        _eventAggregator.GetEvent<CallCenterReconnectedEvent>().Publish();
        return Task.CompletedTask;
    }

    private async Task InitSignalRNotificationForUserAsync()
    {
        // This runs before the connection starts, so JoinRoomAsync only records the rooms and the
        // SocketConnected listener sends the subscribe calls later. For user "u1" and tenant "t1"
        // the rooms are "v2.u1" and "v2.t.t1".
        await JoinRoomAsync($"v2.{_userId}");
        await JoinRoomAsync($"v2.t.{_tenantId}");
    }

    public async Task StartAsync(string token, string userId, string sip, string tenantId)
    {
        _userId = userId;
        _sip = sip;
        _tenantId = tenantId;
        // Marks the shared helper as omnichannel before any notification can reach it.
        _callSessionHelper.CallCenterType = CCType.OMNICHANNEL;

        InitConnection();
        try
        {
            _logger.LogInformation("SignalR connected successfully");
            // Listeners are registered before the connection starts, so notifications that arrive
            // right after connecting are not missed.
            SetupEvents();
            await InitSignalRNotificationForUserAsync();
            await _connection!.StartAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError("Start connection failed: {0}", ex.ToString());
            // The exception is logged and rethrown, so callers still see start failures.
            throw;
        }
    }

    public async Task StopAsync()
    {
        if (_connection is not null)
        {
            // Unsubscribes from the rooms first, while the connection may still be open; after
            // StopAsync the state is no longer Connected, and only the local list would change.
            await RemoveEvents();
            await _connection.StopAsync();
            await _connection.DisposeAsync();
        }

        _logger.LogInformation("SignalRV2 CC4All client stopped");
    }

    private async Task RemoveEvents()
    {
        // Copies the list because LeaveRoomAsync removes items from it, and enumerating the list
        // itself while removing would throw.
        string[] rooms = _joinedRooms.ToArray();
        foreach (var room in rooms)
        {
            await LeaveRoomAsync(room);
        }
    }

    private async Task JoinRoomAsync(string room)
    {
        // Subscribe is sent only on a live connection, but the room is recorded either way so the
        // SocketConnected listener can send it later.
        if (_connection!.State == HubConnectionState.Connected)
        {
            await _connection.SendAsync(NotificationHubOperations.SubscribeToNotificationHub.ToString(), room);
            _logger.LogInformation("Join room " + room);
        }

        if (_joinedRooms.Contains(room))
        {
            return;
        }

        _joinedRooms.Add(room);
    }

    private async Task LeaveRoomAsync(string room)
    {
        // The room is dropped from the list even when no unsubscribe could be sent.
        if (_connection!.State == HubConnectionState.Connected)
        {
            await _connection.SendAsync(NotificationHubOperations.UnSubscribeToNotificationHub.ToString(), room);
        }

        if (_joinedRooms.Contains(room))
        {
            _joinedRooms.Remove(room);
        }
    }

    private void SetupEvents()
    {
        // On each socket-connected message, resends subscribe for every recorded room;
        // JoinRoomAsync finds each one already listed, so the list is not changed during the loop.
        _connection!.On<string>(EventOperationNames.SocketConnected, async (notification) =>
        {
            _logger.LogInformation("User connected to socket:  " + notification);
            foreach (var item in _joinedRooms)
            {
                await JoinRoomAsync(item);
            }
        });

        // Collects every public const string of EventOperationNames as a field name mapped to its
        // value; the value is the hub method listened for, and the name is parsed into
        // EventOperationV2.
        var eventOperations = typeof(EventOperationNames)
            .GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy)
            .Where(f => f.IsLiteral && !f.IsInitOnly)
            .ToDictionary(f => f.Name, f => f.GetRawConstantValue()?.ToString());

        foreach (var notificationType in eventOperations)
        {
            // Skipped because SocketConnected already has its own listener above.
            if (notificationType.Value == EventOperationNames.SocketConnected)
            {
                continue;
            }

            // Route notifications; only call v2 handlers
            _connection.On<object>(notificationType.Value, (notification) =>
            {
                _logger.LogInformation("Notification received " + notificationType.Key + " \n Data = " + notification);
                // Case-sensitive parse of the field name; on failure op is null and the
                // notification is only trace-logged. The payload's ToString text is what the
                // handlers deserialize.
                _ = Enum.TryParse(typeof(EventOperationV2), notificationType.Key, out var op);
                OnServerNotification(op as EventOperationV2?, notification.ToString());
            });
        }
    }

    private void OnServerNotification(EventOperationV2? operation, string data)
    {
        // Notifications with no V2 handler, such as QueueChanged, end here.
        if (operation is null || !_handlers.ContainsKey(operation.Value))
        {
            _logger.LogTrace("Unhandled notification event: {Operation} {Data}", operation, data);
            return;
        }

        _handlers[operation.Value](data);
    }
}
