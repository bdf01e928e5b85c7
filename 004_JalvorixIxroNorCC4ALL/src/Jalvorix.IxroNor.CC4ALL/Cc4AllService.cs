/*
 * Drives one agent's call-center session over a Socket.IO connection. StartAsync registers the
 * server listeners and connects. AuthenticateAsync signs in and stores the SIP address, JWT and
 * user id that later requests rely on, and most remaining operations build a SocketBaseRequest and
 * emit it. A request that expects a reply gets a fresh GUID and a callback stored in _handlers;
 * the "invokeServiceResult" listener finds that callback by id, runs it and removes it. Replies
 * and server pushes are mostly published through the Prism event aggregator rather than returned.
 * Requests that go through InvokeServiceWithTokenAsync are dropped until login has stored a token,
 * so call StartAsync, then AuthenticateAsync, then the rest.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Helpers;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Settings;
using Jalvorix.IxroNor.Common.Models;
using SocketIOClient;

namespace Jalvorix.IxroNor.CC4All;

public class Cc4AllService
{
    /// <summary>
    /// SocketIoTimeoutSeconds bounds the connect, the login reply, the agent call-session lookup
    /// and each contacts page; DtmfToneDelayMs spaces DTMF tones.
    /// </summary>
    private readonly Cc4AllSettings _settings;
    private readonly IEventAggregator _eventAggregator;
    private readonly CallSessionHelper _callSessionHelper;
    private readonly ILogger<Cc4AllService> _logger;
    private readonly ITimeProvider _timeProvider;
    /// <summary>
    /// Created once in the constructor; StartAsync adds the listeners to this same instance.
    /// </summary>
    private readonly SocketIO _client;
    /// <summary>
    /// Lowercased SIP address from login, empty until then. It is sent as the request target for
    /// agent operations and filters presence notifications.
    /// </summary>
    private string _sip = "";
    /// <summary>
    /// Deployment key from StartAsync. It is the Target of service calls and both the room id and
    /// the room password in joinToken.
    /// </summary>
    private string _target;
    /// <summary>
    /// JWT from login and null before it; an empty value makes InvokeServiceWithTokenAsync and
    /// JoinTokenAsync return without sending anything.
    /// </summary>
    private string _token;
    /// <summary>
    /// Stays 0 when the login UserId cannot be parsed as an int.
    /// </summary>
    private int _userId;
    /// <summary>
    /// Pending reply callbacks keyed by UniqueServiceCallId. An entry leaves when its reply
    /// arrives, or on the timeout paths of AuthenticateAsync and GetAgentCallSessionAsync; other
    /// entries remain until a reply comes.
    /// </summary>
    private readonly ConcurrentDictionary<string, Action<string>> _handlers = new();
    /// <summary>
    /// External user id given to AuthenticateAsync; only GetAgentCallSessionAsync sends it.
    /// </summary>
    private string _azureUserId;

    public Cc4AllService(IOptions<Cc4AllSettings> settings, IEventAggregator eventAggregator, CallSessionHelper callSessionHelper, ILogger<Cc4AllService> logger, ITimeProvider timeProvider)
    {
        _settings = settings.Value;
        _eventAggregator = eventAggregator;
        _callSessionHelper = callSessionHelper;
        _logger = logger;
        _timeProvider = timeProvider;
        
        // The library timeout is 5 seconds longer than the setting, so the WaitAsync in
        // StartAsync, which uses the plain setting, gives up first. For example, a setting of 10
        // makes the client wait 15 s while StartAsync returns false after 10 s.
        var socketIoTimeout = TimeSpan.FromSeconds(_settings.SocketIoTimeoutSeconds + 5);
        _client = new SocketIO(_settings.SocketUrl, new SocketIOOptions()
        {
            EIO = 3,
            ConnectionTimeout = socketIoTimeout
        });

        // Subscribed in the constructor, so there is one reconnect handler per instance no matter
        // how often StartAsync runs.
        _client.OnReconnected += OnCc4AllReconnected;
    }

    /// <summary>
    /// Tells subscribers the socket came back so they can refresh their state; the int argument is
    /// ignored.
    /// </summary>
    private void OnCc4AllReconnected(object sender, int e)
    {
        _logger.LogWarning("CC4All connection reconnected.");
        _eventAggregator.GetEvent<CallCenterReconnectedEvent>().Publish();
    }

    public bool IsConnected => _client.Connected;

    /// <summary>
    /// Returns false only when the connect times out; any other exception from ConnectAsync
    /// propagates to the caller. The listeners are registered before connecting so no early event
    /// is missed.
    /// </summary>
    public async Task<bool> StartAsync(string deploymentKey)
    {
        _logger.LogInformation("Starting CC4All service {@Settings}...", _settings);

        _target = deploymentKey;
        _callSessionHelper.CallCenterType = CCType.CC4All;

        // Runs on every server confirmation of a connection, including reconnects, and rejoins the
        // token room. Before login, JoinTokenAsync only logs that the token is empty.
        _client.On("mySocketConnected", async response =>
        {
            var result = response.GetValue<SocketConnectionData>();
            _logger.LogInformation("Socket client connected {@Response}", result);
            
            await JoinTokenAsync().ConfigureAwait(false);
        });

        // Dispatches server pushes by Operation. Notifications with null RequestData are dropped
        // before the switch, and operations not listed below are ignored.
        _client.On("serverNotification", response =>
        {
            var notification = response.GetValue<ServerNotification>();
            if (notification.RequestData == null)
            {
                _logger.LogWarning("Empty request data notification received {@Notification} Do nothing...", notification);
                return;
            }

            switch (notification.Operation)
            {
                case "PresenceAndNoteSet":
                    // Only presence changes for this agent pass. The string comparison is
                    // case-sensitive, and _sip is lowercased, so a Target in another case is
                    // skipped.
                    if (notification.Target != _sip)
                    {
                        return;
                    }
                    
                    var presence = JsonSerializer.Deserialize<PresenceData>(notification.RequestData);
                    _logger.LogInformation("Presence changed: {@Presence}", presence);
                    if (presence != null)
                    {
                        _eventAggregator.GetEvent<PresenceChanged>().Publish(presence);
                    }
                    break;
                
                // A queue entry appears or disappears. ChangeType "Removed" maps to Left, and any
                // other value, null included, maps to Entered. StartDate is the local time of
                // receipt, not a time sent by the server.
                case "WaitingMediaChange":
                {
                    var waitingMedia = JsonSerializer.Deserialize<WaitingMediaWrapper>(notification.RequestData);
                    if (waitingMedia == null)
                    {
                        break;
                    }

                    _callSessionHelper.SendCallQueueUpdate(new CallSession()
                    {
                        SessionId = waitingMedia.WaitingMedia.SessionId,
                        StartDate = _timeProvider.Now.LocalDateTime,
                        ConferenceAction = waitingMedia.ChangeType == "Removed"
                            ? ConferenceStatusAction.Left
                            : ConferenceStatusAction.Entered
                    });
                    break;
                }
                // Hands the session state to CallSessionHelper together with the agent's SIP
                // address, inside a logging scope so every log entry written during ProcessCall
                // carries the call id.
                case "CallSessionStateChanged":
                    var session = JsonSerializer.Deserialize<CallSession>(notification.RequestData);
                    if (session == null)
                    {
                        _logger.LogWarning("Couldn't get call session from notification {@Notification}",
                            notification);
                        break;
                    }
                    
                    // Log with the session id
                    using (_logger.BeginScope("{CallId}", session.SessionId))
                    {
                        _callSessionHelper.ProcessCall(session, _sip, true);
                    }
                    break;
            }
        });

        // Replies are matched to requests by UniqueServiceCallId. Replies with no id, or with an
        // id already removed (for example after a timeout), are only logged.
        _client.On("invokeServiceResult", ev =>
        {
            var response = ev.GetValue<SocketBaseResponse>();
            if (string.IsNullOrEmpty(response?.UniqueServiceCallId)
                || !_handlers.TryGetValue(response.UniqueServiceCallId, out var action))
            {
                _logger.LogInformation("No request callback for {@Response}", response);
                return;
            }

            // The callback runs before the entry is removed, so an exception thrown by the
            // callback leaves the entry in _handlers.
            action.Invoke(response.ResponseData);
            _handlers.TryRemove(response.UniqueServiceCallId, out _);
        });

        try
        {
            //Raise TimeoutException on missing connection
            await _client.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(_settings.SocketIoTimeoutSeconds));
        }
        catch (TimeoutException)
        {
            _logger.LogError("CC4All service connection error: SocketIO ConnectAsync timeout.");
            return false;
        }
        
        _logger.LogInformation("CC4All service started {@Settings}", _settings);

        return true;
    }

    /// <summary>
    /// Sends the sign-in request through InvokeServiceAsync rather than
    /// InvokeServiceWithTokenAsync, because _token is still empty on the first login and the
    /// token-gated path would drop the request. The outcome is reported only through the
    /// Authenticated or AuthenticationFailed events.
    /// </summary>
    public async Task AuthenticateAsync(string token, string azureUserId)
    {
        var request = new SocketBaseRequest
        {
            Operation = "SignInAzureAD",
            RequestData = new SocketTokenRequest
            {
                Token = token,
                Target = _target
            }
        };
        
        // Completed as the first step of the callback, so any reply, even an empty or invalid one,
        // ends the wait below; failures are reported through events instead.
        var responseReceived = new TaskCompletionSource();
        try
        {
            // The lambda is converted to Action<string?> and so is async void: the await of
            // JoinTokenAsync inside it is not awaited by the listener. The outer WaitAsync only
            // bounds the emit, and the second WaitAsync waits for the reply, so the total wait can
            // reach twice the setting.
            await InvokeServiceAsync(request, async response =>
            {
                responseReceived.TrySetResult();
                if (response == null)
                {
                    _logger.LogWarning("Response for {@Request} is empty", request);
                    return;
                }

                LoginResponseData? deserializedResponse;
                try
                {
                    deserializedResponse = JsonSerializer.Deserialize<LoginResponseData>(response);
                }
                catch (JsonException ex)
                {
                    _logger.LogWarning(ex, "Response data is invalid, request: {@Request}, response: {@Response}", request, response);
                    _eventAggregator.GetEvent<AgentCallCenterAuthenticationFailed>().Publish("Response data is invalid");
                    return;
                }
                
                if (deserializedResponse == null)
                {
                    _logger.LogWarning("Response data is empty, request: {@Request}, response: {@Response}", request, response);
                    _eventAggregator.GetEvent<AgentCallCenterAuthenticationFailed>().Publish("Response data is empty");
                    return;
                }

                var error = CheckResponseForErrors(deserializedResponse);
                if (error != null)
                {
                    _eventAggregator.GetEvent<AgentCallCenterAuthenticationFailed>().Publish(error);
                    return;
                }

                var data = deserializedResponse.Data;
                if (data == null)
                {
                    _eventAggregator.GetEvent<AgentCallCenterAuthenticationFailed>().Publish("Login data is empty");
                    return;
                }

                // A null Sip becomes "". UserId "42" gives 42, while "abc" or null gives 0.
                _sip = data.Sip?.ToLower() ?? "";
                _token = data.Jwt;
                _userId = int.TryParse(data.UserId, out var parsedUserId) ? parsedUserId : 0;
                _azureUserId = azureUserId;

                // Subscribers learn of the login before the token room is joined.
                _eventAggregator.GetEvent<AgentCallCenterAuthenticated>().Publish(data);

                // The connect confirmation may have arrived before a token existed, so the room is
                // joined here once the JWT is known.
                await JoinTokenAsync().ConfigureAwait(false);
            }).WaitAsync(TimeSpan.FromSeconds(_settings.SocketIoTimeoutSeconds)).ConfigureAwait(false);
            await responseReceived.Task.WaitAsync(TimeSpan.FromSeconds(_settings.SocketIoTimeoutSeconds)).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // Drops the pending callback so a late reply is only logged, then reports the timeout
            // as a login failure.
            _handlers.TryRemove(request.UniqueServiceCallId ?? "", out _);
            _eventAggregator.GetEvent<AgentCallCenterAuthenticationFailed>().Publish("SocketIO client Emit connection timeout.");
        }
    }

    /// <summary>
    /// Publishes the deserialized presence; a JSON null reply is published as null.
    /// </summary>
    public async Task GetCurrentPresenceAsync()
    {
        var request = new SocketBaseRequest
        {
            Operation = "GetCurrentPresence",
            RequestData = new
            {
                target = _sip
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            if (response == null)
            {
                _logger.LogWarning("Response for request {@Request} is empty", request);
                return;
            }

            var currentPresence = JsonSerializer.Deserialize<PresenceData>(response);
            _logger.LogInformation("Current presence {@Response}", currentPresence);
            _eventAggregator.GetEvent<CurrentPresenceLoaded>().Publish(currentPresence);
        }, false);
    }

    public async Task ChangePresence(Presence presence, string note)
    {
        var request = new SocketBaseRequest
        {
            Operation = "ChangePresence",
            RequestData = new
            {
                target = _sip,
                presence = presence.ToString(),
                note
            }
        };
        // The empty callback still registers a handler, so the reply is matched and removed from
        // _handlers.
        await InvokeServiceWithTokenAsync(request, _ => {}, false);
    }
    
    /// <summary>
    /// CancelWrapUp goes through InvokeServiceAsync, so it is emitted even when no token is stored.
    /// The StopWrapUp notification that follows carries the previous presence name and note.
    /// </summary>
    public async Task CancelWrapUpAsync(Presence presence, string note)
    {
        var request = new SocketBaseRequest
        {
            Operation = "CancelWrapUp",
            RequestData = new
            {
                target = _sip,
                presence,
                note
            }
        };
        await InvokeServiceAsync(request, _ => { }, false);
        
        var notification = new SocketBaseRequest
        {
            Operation = "StopWrapUp",
            RequestData = new
            {
                oldUserPresence = presence.ToString(),
                oldUserNote = note
            }
        };
        // Sent as a notification: it goes on the "serverNotification" channel with Target set to
        // _sip. With no callback, no handler is stored.
        await InvokeServiceWithTokenAsync(notification, null, true);
    }

    /// <summary>
    /// Sends the numeric user id; a JSON null reply is published as an empty list.
    /// </summary>
    public async Task GetQueuesAsync()
    {
        var request = new SocketBaseRequest
        {
            Operation = "GetQueues",
            RequestData = new
            {
                id = _userId
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            if (response == null)
            {
                _logger.LogWarning("Response for request {@Request} is empty", request);
                return;
            }

            var data = JsonSerializer.Deserialize<List<QueueData>>(response) ?? new List<QueueData>();
            _logger.LogInformation("Get queues response: {@Queues}", data);
            _eventAggregator.GetEvent<QueuesLoaded>().Publish(data);
        }, false);
    }
    
    public async Task GetEndpointsAsync()
    {
        // RequestData is the bare user id, so it is serialized as a JSON number, for example 42.
        var request = new SocketBaseRequest
        {
            Operation = "GetEndPointListForAgent",
            RequestData = _userId
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            if (response == null)
            {
                _logger.LogWarning("Response for request {@Request} is empty", request);
                return;
            }

            var data = JsonSerializer.Deserialize<List<EndpointData>>(response) ?? new List<EndpointData>();
            _logger.LogInformation("Get endpoints response: {@Endpoints}", data);
            _eventAggregator.GetEvent<EndpointsLoaded>().Publish(data);
        }, false);
    }
    
    /// <summary>
    /// Fetches one page of contacts, by default the first 100 sorted ascending by the given column.
    /// </summary>
    public async Task GetContactsAsync(int start = 0, int size = 100, string keyword = "", string sortColumn = "Agent")
    {
        var request = new SocketBaseRequest
        {
            Operation = "FilterContactsViaLucene",
            RequestData = new
            {
                keyword,
                start,
                size,
                sortColumn,
                sortDescending = false
            },
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            if (response == null)
            {
                _logger.LogWarning("Response for request {@Request} is empty", request);
                return;
            }

            var data = JsonSerializer.Deserialize<ContactData>(response) ?? new ContactData();
            _logger.LogInformation("Get contacts response: {@Response}", data);
            _eventAggregator.GetEvent<ContactsLoaded>().Publish(data);
        }, false);
    }
    
    /// <summary>
    /// Pages through all contacts 100 at a time and publishes them once.
    /// InvokeServiceWithTokenAsync returns right after the emit, so the loop polls
    /// currentRequestInProgress every 100 ms until the reply callback clears it. For example, with
    /// a server Count of 250, pages start at 0, 100 and 200, and after the third reply readed is
    /// 250, which ends the loop.
    /// </summary>
    public async Task GetAllContactsAsync(string keyword = "", string sortColumn = "Agent")
    {
        var contacts = new List<Cc4AllContact>();
        var start = 0;
        var readed = 0;
        var totalCount = 0;
        var readEnded = false;
        var currentRequestInProgress = false;
        var requestStarted = _timeProvider.Now;
        while (!readEnded)
        {
            if (currentRequestInProgress)
            {
                // Each page gets SocketIoTimeoutSeconds. If no token is stored, nothing is
                // emitted, the flag stays set and this timeout ends the loop with an empty list.
                if (_timeProvider.Now - requestStarted > TimeSpan.FromSeconds(_settings.SocketIoTimeoutSeconds))
                {
                    _logger.LogWarning("Contacts request was not answered in time");
                    readEnded = true;
                    break;
                }
                
                //Wait until current request will be ended or reconnected
                await Task.Delay(100);
                continue;
            }
            
            var request = new SocketBaseRequest
            {
                Operation = "FilterContactsViaLucene",
                RequestData = new
                {
                    keyword,
                    start,
                    size = 100,
                    sortColumn,
                    sortDescending = false
                }
            };
            
            currentRequestInProgress = true;
            requestStarted = _timeProvider.Now;
            await InvokeServiceWithTokenAsync(request, response =>
            {
                try
                {
                    if (response == null)
                    {
                        _logger.LogWarning("Response for request {@Request} is empty", request);
                        readEnded = true;
                        return;
                    }
            
                    var data = JsonSerializer.Deserialize<ContactData>(response) ?? new ContactData();
                    if (data.ResultList != null)
                    {
                        contacts.AddRange(data.ResultList);
                    }
            
                    var count = data.ResultList == null ? 0 : data.ResultList.Count;
                    readed += count;
                    start += count;
                    totalCount = data.Count;
            
                    _logger.LogInformation("Get contacts response: {@Response}", data);
                    // A server Count of 0 ends the loop after the first reply.
                    if (readed >= data.Count)
                    {
                        readEnded = true;
                        readed = 0;
                    }
                }
                finally
                {
                    // Cleared even when deserialization throws. In that case start has not
                    // advanced, so the same page is requested again.
                    currentRequestInProgress = false;
                }
            }, false);
        }
        
        // Published even after a timeout, with whatever pages arrived and the last Count reported
        // by the server.
        _eventAggregator.GetEvent<ContactsLoaded>().Publish(new ContactData
        {
            Count = totalCount,
            ResultList = contacts
        });
    }
    
    /// <summary>
    /// Transfer operations nest the agent, conversation and session in basicComp and always send
    /// the target type Agent. The reply is only logged.
    /// </summary>
    public async Task WarmTransferStart(string conversationKey, string sessionId, string targetUri)
    {
        var request = new SocketBaseRequest
        {
            Operation = "WarmTransferStart",
            RequestData = new 
            {
                basicComp = new
                {
                    target = _sip,
                    conversationId = conversationKey,
                    sessionKey = sessionId
                },
                targetUri = targetUri,
                targetType = ContactType.Agent
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Warm transfer initiated. {@Response}", response);
        }, false);
    }
    
    /// <summary>
    /// Places a call for this agent from fromUri to toUri over the chosen endpoint; the reply is
    /// only logged.
    /// </summary>
    public async Task OutboundCall(int endpointId, string fromUri, string toUri)
    {
        var request = new SocketBaseRequest
        {
            Operation = "CreateOutboundCall",
            RequestData = new
            {
                agentUsername = _sip,
                agentonphone = true,
                fromUri = fromUri,
                toUri = toUri,
                enpointId = endpointId
            }
        };
        
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Outbound call created {@Response}", response);
        }, false);
    }
    
    public async Task WarmTransferCancel(string conversationKey, string sessionId, string targetUri)
    {
        var request = new SocketBaseRequest
        {
            Operation = "WarmTransferCancel",
            RequestData = new
            {
                basicComp = new
                {
                    target = _sip,
                    conversationId = conversationKey,
                    sessionKey = sessionId
                },
                targetUri = targetUri,
                targetType = ContactType.Agent
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Warm transfer cancelled {@Response}", response);
        }, false);
    }
    
    public async Task HoldCallAsync(string conversationKey, string sessionId)
    {
        var request = new SocketBaseRequest
        {
            Operation = "AgentPutOnHold",
            RequestData = new
            {
                target = _sip,
                conversationId = conversationKey,
                sessionKey = sessionId
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Hold call: {@Response}", response);
        }, false);
    }
    
    public async Task ResumeCallAsync(string conversationKey, string sessionId)
    {
        var request = new SocketBaseRequest
        {
            Operation = "AgentResumed",
            RequestData = new
            {
                target = _sip,
                conversationId = conversationKey,
                sessionKey = sessionId
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Resume call: {@Response}", response);
        }, false);
    }
    
    /// <summary>
    /// Looks up the agent's current session first. NotFound covers no session, an empty reply and a
    /// timed-out lookup, and OtherCall means a different session is active. Success means only that
    /// EjectFromMeeting was emitted for the agent's own SIP address; no reply is awaited.
    /// </summary>
    public async Task<HangUpResult> CloseCall(string conversationKey, string sessionId)
    {
        var agentCallSessionData = await GetAgentCallSessionAsync();
        if (agentCallSessionData == null || agentCallSessionData.SessionId != sessionId)
        {
            _logger.LogError("Current call not found for user. It seems it was already terminated. Hang up unavailable.");
            
            return agentCallSessionData == null ? HangUpResult.NotFound : HangUpResult.OtherCall;
        }
        
        var request = new SocketBaseRequest
        {
            Operation = "EjectFromMeeting",
            RequestData = new 
            {
                target = _sip,
                conversationId = conversationKey, 
                sessionKey = sessionId
            }
        };
        await InvokeServiceWithTokenAsync(request, null, false);
        
        return HangUpResult.Success;
    }

    /// <summary>
    /// Blocks the calling thread on a ManualResetEvent for up to SocketIoTimeoutSeconds, and the
    /// reply listener sets it. Returns null on an empty reply, a JSON null, a timeout, or when no
    /// token is stored, in which case the request is never sent and the wait runs out.
    /// </summary>
    public async Task<ICallSession> GetAgentCallSessionAsync()
    {
        var request = new SocketBaseRequest
        {
            Operation = "AgentCallSession",
            RequestData = new
            {
                agentUsername = _sip,
                agentUserId = _userId,
                AzureUserId = _azureUserId
            }
        };
        var waitEvent = new ManualResetEvent(false);
        CallSession result = null;
        try
        {
            await InvokeServiceWithTokenAsync(request, response =>
            {
                if (response == null)
                {
                    _logger.LogWarning("Response for request {@Request} is empty", request);
                    waitEvent.Set();
                    return;
                }
                result = JsonSerializer.Deserialize<CallSession>(response);
                _logger.LogInformation("Agent call session response: {@AgentCallSession}", result);
                waitEvent.Set();
            }, false);
        
            // On timeout, the handler is removed so a late reply is only logged.
            if (!waitEvent.WaitOne(TimeSpan.FromSeconds(_settings.SocketIoTimeoutSeconds)))
            {
                _logger.LogWarning("Agent call session request was not answered in time");
                _handlers.TryRemove(request.UniqueServiceCallId ?? "", out _);
            }
        }
        finally
        {
            waitEvent.Dispose();
            waitEvent = null!;
        }

        return result;
    }

    /// <summary>
    /// Unlike CloseCall, the target is the given URI rather than the agent's SIP address, and there
    /// is no session check.
    /// </summary>
    public async Task EjectFromMeeting(string conversationKey, string sessionId, string ejectSourceUri)
    {
        var request = new SocketBaseRequest
        {
            Operation = "EjectFromMeeting",
            RequestData = new 
            {
                target = ejectSourceUri,
                conversationId = conversationKey, 
                sessionKey = sessionId
            }
        };
        await InvokeServiceWithTokenAsync(request, null, false);
    }
    
    /// <summary>
    /// Sends each character as its own SendTone request, in order, and sleeps after each one, the
    /// last included. For example, "123" with a 200 ms delay sends three requests and blocks the
    /// thread for about 600 ms in total.
    /// </summary>
    public async Task SendDtmfAsync(string conversationKey, string tone)
    {
        foreach (var symbol in tone)
        {
            await SendDtmfAsync(conversationKey, symbol);
            Thread.Sleep(_settings.DtmfToneDelayMs);
        }
    }
    
    /// <summary>
    /// The char is serialized as a one-character JSON string, such as "5".
    /// </summary>
    private async Task SendDtmfAsync(string conversationKey, char tone)
    {
        var request = new SocketBaseRequest
        {
            Operation = "SendTone",
            RequestData = new 
            {
                target = _sip, 
                conversationId = conversationKey, 
                tone
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Send dtmf tone '{tone}': {@Response}", tone, response);
        }, false);
    }
    
    /// <summary>
    /// Moves the agent to the caller's leg during a warm transfer; the reply is only logged.
    /// </summary>
    public async Task SwitchToCallerDuringWarmTransfer(string conversationKey, string sessionId)
    {
        var request = new SocketBaseRequest
        {
            Operation = "SwitchToCallerDuringWarmTransfer",
            RequestData = new 
            {
                target = _sip, 
                conversationId = conversationKey, 
                sessionKey = sessionId
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Switch to caller during warm transfer: {@Response}", response);
        }, false);
    }
    
    /// <summary>
    /// Moves the agent to the transfer target's leg during a warm transfer; the reply is only
    /// logged.
    /// </summary>
    public async Task SwitchToAgentDuringWarmTransfer(string conversationKey, string sessionId)
    {
        var request = new SocketBaseRequest
        {
            Operation = "SwitchToAgentDuringWarmTransfer",
            RequestData = new 
            {
                target = _sip, 
                conversationId = conversationKey, 
                sessionKey = sessionId
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Switch to agent during warm transfer: {@Response}", response);
        }, false);
    }
    
    /// <summary>
    /// Flips recording for the session; the reply is only logged, so the new state is not known
    /// here.
    /// </summary>
    public async Task ToggleRecording(string conversationKey, string sessionId)
    {
        var request = new SocketBaseRequest
        {
            Operation = "ToggleRecording",
            RequestData = new
            {
                target = _sip, 
                conversationId = conversationKey, 
                sessionKey = sessionId
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Toggle record: {@Response}", response);
        }, false);
    }
    
    /// <summary>
    /// Same operation as GetAgentCallSessionAsync but without the external user id. The reply is
    /// only logged and nothing waits for it.
    /// </summary>
    public async Task GetAgentCallSession()
    {
        var request = new SocketBaseRequest
        {
            Operation = "AgentCallSession",
            RequestData = new
            {
                agentUsername = _sip,
                agentUserId = _userId
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Get agent call session: {@Response}", response);
        }, false);
    }
    
    public async Task ColdTransfer(string conversationKey, string sessionId, string targetUri)
    {
        var request = new SocketBaseRequest
        {
            Operation = "ColdTransfer",
            RequestData = new 
            {
                basicComp = new
                {
                    target = _sip,
                    conversationId = conversationKey,
                    sessionKey = sessionId
                },
                targetUri = targetUri,
                targetType = ContactType.Agent
            }
        };
        await InvokeServiceWithTokenAsync(request, response =>
        {
            _logger.LogInformation("Cold transfer initiated. {@Response}", response);
            // Success is true only when the reply text is exactly "true"; null or any other text
            // publishes false.
            _eventAggregator.GetEvent<ColdTransferInitiateResult>().Publish((conversationKey, response == "true"));
        }, false);
    }

    /// <summary>
    /// Returns null when there is no error. An exception takes precedence over validation failures,
    /// whose messages are comma-joined, so ["a","b"] gives "a,b".
    /// </summary>
    private string CheckResponseForErrors(SocketResponseData response)
    {
        if (response.Exception != null)
        {
            _logger.LogWarning("CC4All failed to proceed request {@Exception}", response.Exception);
            return "Failed to proceed request";
        }

        if (response.ValidationFailures != null && response.ValidationFailures.Any())
        {
            var errorMessage = string.Join(',', response.ValidationFailures.Select(vf => vf.Message));
            // The doubled braces in the interpolated string leave a literal {ValidationErrors}
            // placeholder for structured logging.
            _logger.LogWarning($"CC4All Validation failed {{ValidationErrors}}", errorMessage);
            return errorMessage;
        }

        return null;
    }

    /// <summary>
    /// Only disconnects the socket; listeners and pending handlers stay on the instance.
    /// </summary>
    public async Task DestroyAsync()
    {
        _logger.LogInformation("Stopping CC4All service...");

        await _client.DisconnectAsync();

        _logger.LogInformation("CC4All service stopped");
    }

    /// <summary>
    /// Joins the server room for this token, using the deployment key as both room id and password.
    /// Returns without sending when the token is empty or the socket is disconnected.
    /// </summary>
    public async Task JoinTokenAsync()
    {
        if (string.IsNullOrEmpty(_token))
        {
            _logger.LogWarning("CC4All token is empty");
            return;
        }

        var request = new
        {
            token = _token,
            roomId = _target,
            roomPassword = _target
        };
        if (_client.Connected)
        {
            await _client.EmitAsync("joinToken", ack =>
            {
                _logger.LogInformation("Token joined {@Ack}", ack);
            }, request).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Drops the request, and with it any callback, when no token is stored; no handler is
    /// registered in that case.
    /// </summary>
    private async Task InvokeServiceWithTokenAsync(SocketBaseRequest arguments, Action<string?>? action = null, bool isNotification = false)
    {
        if (string.IsNullOrEmpty(_token))
        {
            _logger.LogWarning("Couldn't process request, authentication token is empty");
            return;
        }
        
        await InvokeServiceAsync(arguments, action, isNotification);
    }
    
    /// <summary>
    /// Mutates the request: it sets Token and Target and replaces RequestData with its JSON string,
    /// so a request object can be sent only once without double-encoding.
    /// </summary>
    private async Task InvokeServiceAsync(SocketBaseRequest arguments, Action<string?>? action = null, bool isNotification = false)
    {
        if (action != null)
        {
            // A fresh GUID per call. The handler is stored before the emit so that a fast reply
            // finds it. TryAdd fails only on a duplicate id, which is logged while the request is
            // still sent.
            arguments.UniqueServiceCallId = Guid.NewGuid().ToString();
            var added = _handlers.TryAdd(arguments.UniqueServiceCallId, action);
            if (!added)
            {
                _logger.LogError("Can't add action handler to dictionary for operation '" + arguments.Operation + "'.");
            }
        }
        arguments.Token = _token;
        // Notifications are addressed to the agent's SIP address, and service calls to the
        // deployment key.
        arguments.Target = isNotification ? _sip : _target;
        arguments.RequestData = JsonSerializer.Serialize(arguments.RequestData);
        
        // When disconnected, nothing is emitted but any handler stays in _handlers, so callers
        // waiting for a reply run into their timeouts.
        if (_client.Connected)
        {
            await _client.EmitAsync(isNotification ? "serverNotification" : "invokeService", arguments);
        }
    }
}
