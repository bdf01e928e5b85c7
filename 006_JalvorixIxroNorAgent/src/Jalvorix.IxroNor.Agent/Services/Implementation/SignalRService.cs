/*
 * Connects the agent to a SignalR hub on the IxroNor server and bridges that connection with the
 * in-process Prism event aggregator. StartAsync builds and starts the connection with identifying
 * headers. It then attaches hub handlers that either act directly (logout, log level, voice bot,
 * customer config) or republish WebRTC payloads as aggregator events, and it subscribes to
 * aggregator request events that become hub invocations. Database-change handlers live in a
 * concurrent dictionary keyed by entity and operation, are dispatched by one shared hub handler,
 * and are re-announced to the server after an automatic reconnect. StartAsync must run before
 * anything else, because every hub subscription and send needs _connection; DestroyAsync undoes
 * the registrations and disposes the connection.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Numerics;
using System.Text.Json;
using System.Web;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Prism.Events;
using Serilog.Events;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.SignalR;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;
using CallEndedEvent = Jalvorix.IxroNor.MultiVideoStream.WebRtc.CallEndedEvent;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

/// <summary>
/// Service to handle all SignalR communication with IxroNor
/// </summary>
public class SignalRService : ISignalRService
{
    /// <summary>
    /// Read once from the options in the constructor; HubName forms the hub path, and the whole
    /// object is logged on start and stop.
    /// </summary>
    private readonly SignalRSettings _settings;
    private readonly ILogger<SignalRService> _logger;
    private readonly IApplicationInfoProvider _appInfoProvider;
    private readonly IVoiceBotService _vbService;
    private readonly IAuthenticationService _authService;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Null before StartAsync and after DestroyAsync; the send helpers check it together with the
    /// connection state and return without sending when there is no active connection.
    /// </summary>
    private HubConnection? _connection;
    /// <summary>
    /// The handles in this group come from HubConnection.On, and disposing one removes that hub
    /// handler; this one exists only while at least one database subscription is registered.
    /// </summary>
    private IDisposable? _databaseChangedEventSusbscription;
    private IDisposable? _agentConnectedEventSusbscription;
    private IDisposable? _logLevelChangedEventSusbscription;
    private IDisposable? _customerConfigChangedEventSusbscription;
    private IDisposable? _voiceBotStreamEventSubscription;
    private IDisposable? _passwordChangedEventSubscription;

    /// <summary>
    /// EntityName is kept so subscriptions can be re-sent to the server after a reconnect; Handler
    /// receives the raw entity object and its version.
    /// </summary>
    private record DbSubscription(string EntityName, Func<object, long, Task> Handler);

    /// <summary>
    /// Keys have the form "{entity}:{operation}", so registering the same entity and operation
    /// again replaces the earlier handler instead of adding a second one.
    /// </summary>
    private readonly ConcurrentDictionary<string, DbSubscription> _databaseSubscriptionsByOperation = new();

    /// <summary>
    /// Holds the participant id from the most recent registration request coming through the
    /// aggregator.
    /// </summary>
    private string? _webrtcParticipantId;

    // WebRTC Event Subscriptions
    private IDisposable? _incomingCallSubscription;
    /// <summary>
    /// Handles for hub handlers whose payloads are republished as WebRTC aggregator events.
    /// </summary>
    private IDisposable? _callRejectedSubscription;
    private IDisposable? _callEndedSubscription;
    private IDisposable? _callErrorSubscription;
    private IDisposable? _receiveAnswerSubscription;
    private IDisposable? _receiveIceCandidateSubscription;
    private IDisposable? _receiveOfferSubscription;

    // Event Aggregation Tokens
    private SubscriptionToken? _reqAcceptToken;
    /// <summary>
    /// Prism tokens for aggregator subscriptions that turn local requests into hub calls;
    /// DestroyAsync uses them to unsubscribe.
    /// </summary>
    private SubscriptionToken? _reqRejectToken;
    private SubscriptionToken? _reqEndToken;
    private SubscriptionToken? _reqSendOfferToken;
    private SubscriptionToken? _reqSendAnswerToken;
    private SubscriptionToken? _reqSendIceToken;
    private SubscriptionToken? _registerRequestToken;
    private SubscriptionToken? _reqUnregisterToken;

    /// <summary>
    /// Raised at the end of reconnect handling, after all database subscriptions have been re-sent.
    /// </summary>
    public event AsyncEventHandler? OnReconnected;
    /// <summary>
    /// Raised synchronously from the hub handler, with this service as the sender.
    /// </summary>
    public event EventHandler<CustomerConfigChangedEvent>? OnCustomerConfigChangedEvent;

    /// <summary>
    /// Main constructor
    /// </summary>
    /// <param name="settings">Settings of service</param>
    /// <param name="appInfoProvider">Applicaiton info provider</param>
    /// <param name="authService">Authentucation service</param>
    /// <param name="logger">Interface logger</param>
    /// <param name="eventAggregator">Interface for PubSub EventAggregator</param>
    /// <param name="vbService">Interface for IVoiceBotService</param>
    public SignalRService(IOptions<SignalRSettings> settings, IApplicationInfoProvider appInfoProvider, IAuthenticationService authService, ILogger<SignalRService> logger, IEventAggregator eventAggregator, IVoiceBotService vbService)
    {
        _settings = settings.Value;
        _logger = logger;
        _appInfoProvider = appInfoProvider;
        _authService = authService;
        _eventAggregator = eventAggregator;
        _vbService = vbService;
    }

    /// <summary>
    /// Starts the service
    /// </summary>
    public async Task StartAsync()
    {
        // UriBuilder keeps the scheme, host and port of IxroNorUrl and replaces the path; a
        // HubName of "agent" gives a path of "/signalr/agent".
        var builder = new UriBuilder(_appInfoProvider.IxroNorUrl)
        {
            Path = $"/signalr/{_settings.HubName}"
        };

        _logger.LogInformation("Starting SignalR service, {@Settings}...", _settings);

        _connection = new HubConnectionBuilder()
            .WithUrl(builder.ToString(), (options) =>
            {
                // These headers identify the agent to the server. Free-text values such as the
                // machine and Windows user names are HTML-encoded first, so a name containing "&"
                // is sent as "&amp;".
                options.Headers.Add("ClientType", "Agent");
                options.Headers.Add("OSVersion", _appInfoProvider.OsVersion);
                options.Headers.Add("Architecture", _appInfoProvider.Architecture);
                options.Headers.Add("ComputerName", HttpUtility.HtmlEncode(_appInfoProvider.MachineName));
                options.Headers.Add("WindowsUserName", HttpUtility.HtmlEncode(_appInfoProvider.WindowsUserName));
                options.Headers.Add("WindowsUserDomain", HttpUtility.HtmlEncode(_appInfoProvider.WindowsUserDomain));
                options.Headers.Add("Version", _appInfoProvider.Version);
                // When AuthInfo is null, the username and session headers are sent as empty
                // strings rather than being left out.
                options.Headers.Add("Username", HttpUtility.HtmlEncode(_authService.AuthInfo?.UserName ?? ""));
                options.Headers.Add("SkypeLogin", HttpUtility.HtmlEncode(_appInfoProvider.AgentSip));
                // Both Skype headers carry the same AgentSip value.
                options.Headers.Add("SkypeDisplayName", HttpUtility.HtmlEncode(_appInfoProvider.AgentSip));
                options.Headers.Add("x-ss-id", _authService.AuthInfo?.SessionId ?? "");
            })
            .WithAutomaticReconnect()
            .Build();

        // Awaited before any registration, so a failed connection throws out of StartAsync before
        // any hub handler or aggregator subscription exists.
        await _connection.StartAsync();

        // This overload uses the payload's type name as the hub method name, so the server must
        // send, for example, "AgentConnectedEvent" for OnAgentConnected to run.
        _agentConnectedEventSusbscription = SubscribeOnEvent<AgentConnectedEvent>(OnAgentConnected);
        _logLevelChangedEventSusbscription = SubscribeOnEvent<LogLevelChangedEvent>(OnLogLevelChanged);
        _customerConfigChangedEventSusbscription = SubscribeOnEvent<CustomerConfigChangedEvent>(OnCustomerConfigChanged);
        _voiceBotStreamEventSubscription = SubscribeOnEvent<VoiceBotStreamEvent>(OnVoiceBotStreamEvent);
        _passwordChangedEventSubscription = SubscribeOnEvent<PasswordChangedEvent>(OnPasswordChanged);

        // The WebRTC messages use explicit hub method names and are republished unchanged, so
        // WebRTC code talks only to the aggregator and never to the connection.
        _incomingCallSubscription = SubscribeOnEvent<IncomingCallPayload>("IncomingCall", payload =>
        {
            _logger.LogInformation("SignalR: Received IncomingCall for CallId {CallId} from {CallerId}", payload.CallId, payload.CallerId);
            _eventAggregator.GetEvent<IncomingCallEvent>().Publish(payload);
        });

        _callRejectedSubscription = SubscribeOnEvent<CallRejectedPayload>("CallRejected", payload =>
        {
            _logger.LogInformation("SignalR: Received CallRejected for CallId {CallId}", payload.CallId);
            _eventAggregator.GetEvent<CallRejectedEvent>().Publish(payload);
        });

        _callEndedSubscription = SubscribeOnEvent<CallEndedPayload>("CallEnded", payload =>
        {
            _logger.LogInformation("SignalR: Received CallEnded for CallId {CallId}", payload.CallId);
            _eventAggregator.GetEvent<CallEndedEvent>().Publish(payload);
        });

        // Hub messages named "Error" are passed on as call errors without being logged here.
        _callErrorSubscription = SubscribeOnEvent<CallErrorPayload>("Error", payload =>
        {
            _eventAggregator.GetEvent<CallErrorEvent>().Publish(payload);
        });

        _receiveAnswerSubscription = SubscribeOnEvent<WebRtcSdpPayload>("ReceiveAnswer", payload =>
        {
            _logger.LogInformation("SignalR: Received Answer for CallId {CallId}", payload.CallId);
            _eventAggregator.GetEvent<ReceiveAnswerEvent>().Publish(payload);
        });

        _receiveIceCandidateSubscription = SubscribeOnEvent<WebRtcIceCandidatePayload>("ReceiveIceCandidate", payload =>
        {
            _logger.LogInformation("SignalR: Received ICE Candidate for CallId {CallId}", payload.CallId);
            _eventAggregator.GetEvent<ReceiveIceCandidateEvent>().Publish(payload);
        });

        _receiveOfferSubscription = SubscribeOnEvent<WebRtcSdpPayload>("ReceiveOffer", payload =>
        {
            _logger.LogInformation("SignalR: Received Offer for CallId {CallId}", payload.CallId);
            _eventAggregator.GetEvent<ReceiveOfferEvent>().Publish(payload);
        });

        // Prism's Subscribe takes an Action, so these async lambdas run fire-and-forget: the
        // publisher does not wait for the hub call, and hub failures are logged inside
        // SendHubRequestAsync.
        _registerRequestToken = _eventAggregator.GetEvent<RequestRegisterWebRtcParticipantEvent>().Subscribe(async p =>
        {
            // The id is stored before the registration is sent, so it is set even if the send is
            // skipped because the connection is down.
            _webrtcParticipantId = p.ParticipantId;
            await RegisterForWebRtcAsync(p.ParticipantId);
        });

        _reqAcceptToken = _eventAggregator.GetEvent<RequestAcceptCallEvent>().Subscribe(async p => await AcceptCallAsync(p.CallId));
        _reqRejectToken = _eventAggregator.GetEvent<RequestRejectCallEvent>().Subscribe(async p => await RejectCallAsync(p.CallId));
        _reqEndToken = _eventAggregator.GetEvent<RequestEndCallEvent>().Subscribe(async p => await EndCallAsync(p.CallId));
        _reqSendOfferToken = _eventAggregator.GetEvent<RequestSendOfferEvent>().Subscribe(async p => await SendOfferAsync(p.CallId, p.Sdp));
        _reqSendAnswerToken = _eventAggregator.GetEvent<RequestSendAnswerEvent>().Subscribe(async p => await SendAnswerAsync(p.CallId, p.Sdp));
        _reqSendIceToken = _eventAggregator.GetEvent<RequestSendIceCandidateEvent>().Subscribe(async p => await SendIceCandidateAsync(p.CallId, p.Candidate, p.SdpMid, p.SdpMLineIndex, p.UsernameFragment));
        // The unregister request carries no payload, hence the parameterless lambda.
        _reqUnregisterToken = _eventAggregator.GetEvent<RequestUnregisterParticipantEvent>().Subscribe(async () => await UnregisterParticipantAsync());

        _logger.LogInformation("SignalR service started, {@Settings}", _settings);

        // The reconnect handler is attached last, once all subscriptions are in place.
        _connection.Reconnected += OnConnectionReconnected;
    }

    /// <summary>
    /// Stops the service
    /// </summary>
    public async Task DestroyAsync()
    {
        _logger.LogInformation("Stopping SignalR service, {@Settings}", _settings);

        // Returns early if the service was never started or was already destroyed, which makes a
        // second call harmless.
        if (_connection == null)
        {
            _logger.LogInformation("SignalR service connection already closed, {@Settings}", _settings);
            return;
        }

        // Each handle here is disposed and then cleared, so a later subscription starts from a
        // clean state.
        if (_databaseChangedEventSusbscription != null)
        {
            _databaseChangedEventSusbscription?.Dispose();
            _databaseChangedEventSusbscription = null;
        }

        if (_agentConnectedEventSusbscription != null)
        {
            _agentConnectedEventSusbscription?.Dispose();
            _agentConnectedEventSusbscription = null;
        }

        if (_logLevelChangedEventSusbscription != null)
        {
            _logLevelChangedEventSusbscription?.Dispose();
            _logLevelChangedEventSusbscription = null;
        }

        if (_voiceBotStreamEventSubscription != null)
        {
            _voiceBotStreamEventSubscription?.Dispose();
            _voiceBotStreamEventSubscription = null;
        }

        // Disposing these handles removes the WebRTC hub handlers from the connection.
        _incomingCallSubscription?.Dispose();
        _callRejectedSubscription?.Dispose();
        _callEndedSubscription?.Dispose();
        _callErrorSubscription?.Dispose();
        _receiveAnswerSubscription?.Dispose();
        _receiveIceCandidateSubscription?.Dispose();
        _receiveOfferSubscription?.Dispose();
        // A Prism SubscriptionToken unsubscribes when it is disposed, so this removes the
        // unregister request handler without calling Unsubscribe.
        _reqUnregisterToken?.Dispose();

        if (_customerConfigChangedEventSusbscription != null)
        {
            _customerConfigChangedEventSusbscription?.Dispose();
            _customerConfigChangedEventSusbscription = null;
        }

        if (_passwordChangedEventSubscription != null)
        {
            _passwordChangedEventSubscription?.Dispose();
            _passwordChangedEventSubscription = null;
        }

        // Removes the aggregator subscriptions, which stops local request events from reaching the
        // hub.
        _eventAggregator.GetEvent<RequestRegisterWebRtcParticipantEvent>().Unsubscribe(_registerRequestToken);
        _eventAggregator.GetEvent<RequestAcceptCallEvent>().Unsubscribe(_reqAcceptToken);
        _eventAggregator.GetEvent<RequestRejectCallEvent>().Unsubscribe(_reqRejectToken);
        _eventAggregator.GetEvent<RequestEndCallEvent>().Unsubscribe(_reqEndToken);
        _eventAggregator.GetEvent<RequestSendOfferEvent>().Unsubscribe(_reqSendOfferToken);
        _eventAggregator.GetEvent<RequestSendAnswerEvent>().Unsubscribe(_reqSendAnswerToken);
        _eventAggregator.GetEvent<RequestSendIceCandidateEvent>().Unsubscribe(_reqSendIceToken);

        // The handler is detached, then the connection is stopped and disposed; setting the field
        // to null makes later sends and DestroyAsync calls take their early-return paths.
        _connection.Reconnected -= OnConnectionReconnected;
        await _connection.StopAsync();
        await _connection.DisposeAsync();

        _connection = null;

        _logger.LogInformation("SignalR service stopped {@Settings}", _settings);
    }

    /// <summary>
    /// Subscribe on database change event
    /// </summary>
    /// <param name="operation">Database operation</param>
    /// <param name="func">Handler which would invoke when database change happen</param>
    /// <param name="entityName">Database entity to subscribe</param>
    /// <typeparam name="T">Type of entity to subscribe</typeparam>
    public async Task SubscribeOnDatabaseChangesAsync<T>(EntityOperations operation, Func<T, long, Task> func, string? entityName = null)
        where T : EntityBase
    {
        // The first registration attaches the single hub handler for DatabaseChangedEvent that
        // dispatches to every entry; while entries remain, it is not attached again.
        if (_databaseSubscriptionsByOperation.Count == 0)
        {
            _databaseChangedEventSusbscription = SubscribeOnEvent<DatabaseChangedEvent>(OnDatabaseChangedEvent);
        }

        // The entity name defaults to the type name, so for T = Customer with no entityName the
        // key is "Customer:" followed by the operation name.
        var dbEntityName = entityName ?? typeof(T).Name;
        var key = $"{dbEntityName}:{operation.ToString()}";

        // The stored wrapper turns the untyped hub payload into T before calling the caller's
        // handler.
        _databaseSubscriptionsByOperation[key] = new DbSubscription(dbEntityName, async (obj, ver) =>
        {
            try
            {
                // The payload is called through dynamic, expecting a GetRawText method as on
                // JsonElement; a null payload gives null json, and the handler is then called with
                // a null entity and the version.
                var json = ((dynamic)obj)?.GetRawText();
                if (json == null)
                {
                    await func(null!, ver);
                    return;
                }

                // Case-insensitive matching lets camelCase JSON properties bind to the PascalCase
                // properties of T.
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                var deserializedObj = JsonSerializer.Deserialize<T>(json, options);

                await func(deserializedObj!, ver);
            }
            catch (Exception ex)
            {
                // Deserialization and handler exceptions are logged and swallowed, so one bad
                // message does not escape into the hub callback.
                _logger.LogError(ex, "Error handling SignalR message.");
            }
        });

        _logger.LogDebug($"Sending DatabaseChangesSubscribeEvent. EntityType: {typeof(T).Name}");
        // The server message names only the entity type, not the operation, and is sent on every
        // call, including repeat registrations of an existing key.
        await SendEventAsync(new DatabaseChangesSubscribeEvent { EntityType = entityName ?? typeof(T).Name });

    }

    /// <summary>
    /// Unsubscribe on database change event
    /// </summary>
    /// <param name="operation">Database operation</param>
    /// <param name="entityName">Entity name</param>
    /// <typeparam name="T">Database type to subscribe</typeparam>
    public async Task UnSubscribeOnDatabaseChangesAsync<T>(EntityOperations operation, string? entityName = null)
        where T : EntityBase
    {
        // The key is rebuilt exactly as in SubscribeOnDatabaseChangesAsync; removing a key that is
        // not present is a no-op.
        var key = $"{entityName ?? typeof(T).Name}:{operation.ToString()}";
        _databaseSubscriptionsByOperation.TryRemove(key, out _);

        _logger.LogDebug($"Sending DatabaseChangesUnsubscribeEvent. EntityType: {typeof(T).Name}");
        // The unsubscribe message is also entity-level only and is sent whether or not a matching
        // key existed.
        await SendEventAsync(new DatabaseChangesUnsubscribeEvent { EntityType = entityName ?? typeof(T).Name });

        // Removing the last entry detaches the shared hub handler; the next subscription
        // re-attaches it because the count is zero again.
        if (_databaseSubscriptionsByOperation.Count == 0)
        {
            _databaseChangedEventSusbscription?.Dispose();
            _databaseChangedEventSusbscription = null;
        }
    }

    private void OnDatabaseChangedEvent(DatabaseChangedEvent e)
    {
        // Builds the key from the event's Type and Operation in the same "{entity}:{operation}"
        // form used for registration; changes without a matching entry are ignored.
        var keyByOperation = $"{e.Type}:{e.Operation.ToString()}";

        if (_databaseSubscriptionsByOperation.ContainsKey(keyByOperation))
        {
            // The hub callback is a synchronous Action, so the async handler is run through
            // AsyncHelper.RunSync.
            AsyncHelper.RunSync(async () => await _databaseSubscriptionsByOperation[keyByOperation].Handler(e.Entity!, e.Version));
        }
    }

    private void OnAgentConnected(AgentConnectedEvent e)
    {
        // Logout is forced only when the connected agent matches this agent's SIP (by display name
        // or login, ignoring case) but reports a different computer name; this machine's own
        // connection events are ignored.
        if (e.AgentInfo != null)
        {
            if (e.AgentInfo.SkypeDisplayName.Equals(_appInfoProvider.AgentSip, StringComparison.InvariantCultureIgnoreCase)
                || e.AgentInfo.SkypeLogin.Equals(_appInfoProvider.AgentSip, StringComparison.InvariantCultureIgnoreCase))
            {
                if (!e.AgentInfo.ComputerName.Equals(_appInfoProvider.MachineName, StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger.LogWarning("Agent logged in another machine. Agent information: {@AgentInfo}", e.AgentInfo);

                    _eventAggregator.GetEvent<DoLogoutEvent>()
                        .Publish(new DoLogoutEventArgs()
                        {
                            RemoteLoggedClient = e.AgentInfo
                        });
                }
            }
        }
    }

    /// <summary>
    /// Forces a logout every time, with a message for the user and no check of the payload.
    /// </summary>
    private void OnPasswordChanged(PasswordChangedEvent e)
    {
        _logger.LogInformation("Agent's password was changed. Forcing logout.");
        _eventAggregator.GetEvent<DoLogoutEvent>()
            .Publish(new DoLogoutEventArgs()
            {
                Message = "Your password was changed. Please log in again."
            });
    }

    private void OnLogLevelChanged(LogLevelChangedEvent e)
    {
        // Maps the application's level onto the shared Serilog level switch; values not listed
        // leave the current minimum level unchanged.
        switch (e.LogLevel)
        {
            case AppLogLevel.None:
                // Fatal + 1 lies above the highest Serilog level, so no log event passes the
                // switch.
                AppLogLevelConfiguration.LevelSwitch.MinimumLevel = LogEventLevel.Fatal + 1;
                break;
            case AppLogLevel.Trace:
                AppLogLevelConfiguration.LevelSwitch.MinimumLevel = LogEventLevel.Verbose;
                break;
            case AppLogLevel.Debug:
                AppLogLevelConfiguration.LevelSwitch.MinimumLevel = LogEventLevel.Debug;
                break;
            case AppLogLevel.Information:
                AppLogLevelConfiguration.LevelSwitch.MinimumLevel = LogEventLevel.Information;
                break;
            case AppLogLevel.Warning:
                AppLogLevelConfiguration.LevelSwitch.MinimumLevel = LogEventLevel.Warning;
                break;
            case AppLogLevel.Error:
                AppLogLevelConfiguration.LevelSwitch.MinimumLevel = LogEventLevel.Error;
                break;
            case AppLogLevel.Fatal:
                AppLogLevelConfiguration.LevelSwitch.MinimumLevel = LogEventLevel.Fatal;
                break;
        }
    }

    private void OnVoiceBotStreamEvent(VoiceBotStreamEvent e)
    {
        _logger.LogInformation("SignalR: Received VoiceBotStreamEvent of type {EventType} for ConferenceId {ConferenceId}", e.EventType, e.ConferenceId);
        // The event is handed to the voice bot service on the hub callback.
        _vbService.HandleEventMessage(e);
    }

    #region WebRTC API Methods

    /// <summary>
    /// Each public WebRTC method logs and delegates to SendHubRequestAsync, so none of them throws
    /// for a missing connection or a hub error.
    /// </summary>
    public async Task RegisterForWebRtcAsync(string participantId)
    {
        _logger.LogInformation("SignalR: Sending RegisterForWebRtc. ParticipantId: {ParticipantId}", participantId);
        await SendHubRequestAsync("RegisterParticipant", participantId);
    }

    public Task UnregisterParticipantAsync()
    {
        _logger.LogInformation("SignalR: Sending UnregisterParticipant");
        return SendHubRequestAsync("UnregisterParticipant");
    }

    public async Task AcceptCallAsync(string callId)
    {
        _logger.LogInformation("SignalR: Sending AcceptCall. CallId: {CallId}", callId);
        await SendHubRequestAsync("AcceptCall", callId);
    }

    public async Task RejectCallAsync(string callId)
    {
        _logger.LogInformation("SignalR: Sending RejectCall. CallId: {CallId}", callId);
        await SendHubRequestAsync("RejectCall", callId);
    }

    public async Task EndCallAsync(string callId)
    {
        _logger.LogInformation("SignalR: Sending EndCall. CallId: {CallId}", callId);
        await SendHubRequestAsync("EndCall", callId);
    }

    public async Task SendOfferAsync(string callId, string offerSdp)
    {
        // The SDP is passed straight through as the second hub argument, after the call id.
        _logger.LogInformation("SignalR: Sending Offer. CallId: {CallId}, OfferSdp: {OfferSdp}", callId, offerSdp);
        await SendHubRequestAsync("SendOffer", callId, offerSdp);
    }

    public async Task SendAnswerAsync(string callId, string answerSdp)
    {
        _logger.LogInformation("SignalR: Sending Answer. CallId: {CallId}, AnswerSdp: {AnswerSdp}", callId, answerSdp);
        await SendHubRequestAsync("SendAnswer", callId, answerSdp);
    }

    public async Task SendIceCandidateAsync(string callId, string candidate, string sdpMid, ushort sdpMLineIndex, string usernameFragment)
    {
        _logger.LogInformation("SignalR: Sending ICE Candidate. CallId: {CallId}, Candidate: {Candidate}, SdpMid: {SdpMid}, SdpMLineIndex: {SdpMLineIndex}, UsernameFragment: {UsernameFragment}", callId, candidate, sdpMid, sdpMLineIndex, usernameFragment);
        // Arguments keep this order on the wire; sdpMLineIndex is boxed into the params array with
        // the strings.
        await SendHubRequestAsync("SendIceCandidate", callId, candidate, sdpMid, sdpMLineIndex, usernameFragment);
    }

    /// <summary>
    /// Unlike SendEventAsync, this helper logs a warning when not connected and catches invocation
    /// errors instead of passing them to the caller.
    /// </summary>
    private async Task SendHubRequestAsync(string methodName, params object[] args)
    {
        if (_connection == null || _connection.State != HubConnectionState.Connected)
        {
            _logger.LogWarning("Cannot send SignalR request '{MethodName}'. Connection is not active.", methodName);
            return;
        }

        try
        {
            // InvokeCoreAsync waits for the server to complete the method, so errors raised on the
            // hub side reach the catch below.
            await _connection.InvokeCoreAsync(methodName, args);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error invoking hub method '{MethodName}'.", methodName);
        }
    }

    #endregion

    private void OnCustomerConfigChanged(CustomerConfigChangedEvent e)
    {
        OnCustomerConfigChangedEvent?.Invoke(this, e);
    }

    /// <summary>
    /// Uses the type name as the hub method, so a DatabaseChangesSubscribeEvent is invoked as
    /// "DatabaseChangesSubscribeEvent". When not connected it returns without logging, and
    /// invocation errors are passed to the caller.
    /// </summary>
    private async Task SendEventAsync<T>(T e)
    {
        if (_connection == null || _connection.State != HubConnectionState.Connected)
        {
            return;
        }

        await _connection.InvokeAsync(typeof(T).Name, e);
    }

    /// <summary>
    /// Returns null when StartAsync has not created a connection, so the handle fields can stay
    /// null.
    /// </summary>
    private IDisposable? SubscribeOnEvent<T>(Action<T> func)
    {
        return _connection?.On(typeof(T).Name, func);
    }

    private IDisposable? SubscribeOnEvent<T>(string eventName, Action<T> handler)
    {
        return _connection?.On(eventName, handler);
    }

    /// <summary>
    /// After an automatic reconnect, every registered entity is first unsubscribed and then
    /// subscribed again; an entity registered for two operations appears twice in each loop.
    /// Failures in SendEventAsync propagate out of this handler.
    /// </summary>
    private async Task OnConnectionReconnected(string? arg)
    {
        foreach (var sub in _databaseSubscriptionsByOperation.Values)
        {
            await SendEventAsync(new DatabaseChangesUnsubscribeEvent { EntityType = sub.EntityName });
        }

        foreach (var sub in _databaseSubscriptionsByOperation.Values)
        {
            await SendEventAsync(new DatabaseChangesSubscribeEvent { EntityType = sub.EntityName });
        }

        // Subscribers are notified only after the database subscriptions have been re-sent.
        if (OnReconnected != null)
        {
            await OnReconnected.Invoke(this, new EventArgs());
        }
    }
}
