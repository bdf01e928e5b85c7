// Stand-in for the CC4All contact centre itself: one signed-in agent, its presence and its current call, kept in
// memory. Call control changes the call and pushes the matching notification on the hub, both in the V1 form
// (`ServerNotification` to room `{userId}`) and the V2 form (one method per operation to room `v2.{userId}`).
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace CC4All.Server;

public class AgentCall
{
    public string Id { get; init; } = Guid.NewGuid().ToString();
    public string CallerName { get; init; } = "";
    public string CallerNumber { get; init; } = "";
    public string QueueId { get; init; } = ContactCentre.QueueId;
    public string QueueName { get; init; } = "Parking help desk";
    public DateTime StartDate { get; init; } = DateTime.UtcNow;
    public DateTime? EndDate { get; set; }
    public bool IsOutbound { get; init; }
    public bool OnHold { get; set; }
    public string? WarmTransferTarget { get; set; }
    public string? TransferredTo { get; set; }
    public string? NoodoeId { get; init; }
    public List<string> Tones { get; } = [];
}

public class ContactCentre(IHubContext<NotificationHub> hub)
{
    public const string UserId = "4f1c2a9e-0000-4000-8000-000000000001";
    public const string Sip = "agent1@cc4all.local";
    public const string FullName = "Agent One";
    public const string QueueId = "9b7d6c10-0000-4000-8000-000000000002";
    public const string EndpointId = "7c0e5a31-0000-4000-8000-000000000003";

    // V1 ConferenceStatusAction and V2 AgentInteractionStatus values, as numbers on the wire.
    private const int Accepted = 0, AgentClosed = 4, Terminated = 6, Offering = 7, WarmInviteSent = 12, WarmAccepted = 15,
        WarmCanceled = 16, WarmSwitchToCaller = 17, WarmSwitchToAgent = 18, AgentColdTransferred = 46;
    private const int V2Offering = 0, V2Active = 1, V2Terminated = 2, V2WarmInviteSent = 4, V2ConsultingCaller = 7,
        V2ConsultingAgent = 8, V2WarmCanceled = 11, V2Paused = 14, V2Resumed = 15, PrimaryAgent = 2;

    private readonly object _lock = new();

    public ConcurrentDictionary<string, string> JoinedRooms { get; } = new();
    public string? Token { get; private set; }
    public string? Target { get; private set; }
    public string Availability { get; private set; } = "Offline";
    public string Activity { get; private set; } = "";
    public string? Note { get; private set; }
    public DateTime PresenceUpdatedAt { get; private set; } = DateTime.UtcNow;
    public AgentCall? CurrentCall { get; private set; }
    public List<AgentCall> History { get; } = [];
    public List<string> Operations { get; } = [];

    public string SignIn(string? idToken, string? target)
    {
        if (string.IsNullOrWhiteSpace(idToken) || idToken.Split('.').Length != 3)
        {
            return null!;
        }

        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var exp = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
        Token = $"{B64("{\"alg\":\"none\",\"typ\":\"JWT\"}")}.{B64($"{{\"sub\":\"{UserId}\",\"tid\":\"{target}\",\"exp\":{exp}}}")}.";
        Target = target;
        return Token;
    }

    public bool IsAuthorized(string? authorization) => Token != null && authorization == "Bearer " + Token;

    public async Task SetPresenceAsync(string? availability, string? note)
    {
        Availability = availability ?? "";
        Activity = availability ?? "";
        Note = note;
        PresenceUpdatedAt = DateTime.UtcNow;
        var presence = new { Id = UserId, Availability, Activity, PresenceType = 0, UpdatedAt = PresenceUpdatedAt };
        await PushV1Async("InternalPresenceChanged", new { HasClient = true, Reason = "ChangedByAgent", Presence = presence });
        await PushV2Async("InternalPresenceChanged", new { hasClient = true, reason = "ChangedByAgent", isChangedByAgent = true, presence });
    }

    /// <summary>A caller rings the agent's queue and the agent takes the call (Offering, then Accepted).</summary>
    public async Task<AgentCall> RingAsync(string callerName, string callerNumber, bool outbound = false, string? noodoeId = null)
    {
        var call = new AgentCall { CallerName = callerName, CallerNumber = callerNumber, IsOutbound = outbound, NoodoeId = noodoeId };
        lock (_lock)
        {
            CurrentCall = call;
        }

        if (!outbound)
        {
            await PushCallAsync(call, Offering, V2Offering);
        }

        await PushCallAsync(call, Accepted, V2Active);
        return call;
    }

    public AgentCall? FindCall(string? scenarioId)
    {
        var call = CurrentCall;
        return call != null && (scenarioId == null || scenarioId == call.Id) ? call : null;
    }

    public async Task<bool> HoldAsync(string? scenarioId, bool hold)
    {
        var call = FindCall(scenarioId);
        if (call == null)
        {
            return false;
        }

        call.OnHold = hold;
        Operations.Add(hold ? "hold" : "resume");
        var notification = new { TenantId = Target, AgentUserId = UserId, Status = hold };
        await PushV1Async("OnHoldStatusChanged", notification);
        await PushV2Async("OnHoldStatusChanged", notification);
        return true;
    }

    public async Task<bool> HangUpAsync(string? scenarioId)
    {
        var call = FindCall(scenarioId);
        if (call == null)
        {
            return false;
        }

        Operations.Add("hangup");
        await EndAsync(call, AgentClosed, V2Terminated);
        return true;
    }

    /// <summary>The caller hangs up.</summary>
    public async Task<bool> CallerLeftAsync()
    {
        var call = CurrentCall;
        if (call == null)
        {
            return false;
        }

        await EndAsync(call, Terminated, V2Terminated);
        return true;
    }

    public async Task<bool> ColdTransferAsync(string? scenarioId, string? target)
    {
        var call = FindCall(scenarioId);
        if (call == null || string.IsNullOrEmpty(target))
        {
            return false;
        }

        call.TransferredTo = target;
        Operations.Add("cold-transfer " + target);
        await EndAsync(call, AgentColdTransferred, V2Terminated);
        return true;
    }

    public async Task<bool> WarmTransferAsync(string step, string? scenarioId, string? target)
    {
        var call = FindCall(scenarioId);
        if (call == null || (step == "start" ? string.IsNullOrEmpty(target) : call.WarmTransferTarget == null))
        {
            return false;
        }

        Operations.Add("warm-" + step + (step == "start" ? " " + target : ""));
        switch (step)
        {
            case "start":
                call.WarmTransferTarget = target;
                await PushCallAsync(call, WarmInviteSent, V2WarmInviteSent);
                break;
            case "cancel":
                await PushCallAsync(call, WarmCanceled, V2WarmCanceled);
                call.WarmTransferTarget = null;
                break;
            case "consultcaller":
                await PushCallAsync(call, WarmSwitchToCaller, V2ConsultingCaller);
                break;
            case "consultagent":
                await PushCallAsync(call, WarmSwitchToAgent, V2ConsultingAgent);
                break;
            case "finalize":
                // The target agent now holds the call; for this agent it has ended.
                call.TransferredTo = call.WarmTransferTarget;
                await PushV1Async("CallSessionStateChanged", V1CallState(call, WarmAccepted, call.WarmTransferTarget!, Sip));
                await EndAsync(call, null, V2Terminated);
                break;
            default:
                return false;
        }

        return true;
    }

    public bool SendTone(string? scenarioId, string? tone)
    {
        var call = FindCall(scenarioId);
        if (call == null || string.IsNullOrEmpty(tone) || tone.Any(c => !"0123456789*#ABCD".Contains(c)))
        {
            return false;
        }

        call.Tones.Add(tone);
        return true;
    }

    private async Task EndAsync(AgentCall call, int? v1Action, int v2State)
    {
        lock (_lock)
        {
            call.EndDate = DateTime.UtcNow;
            History.Insert(0, call);
            if (CurrentCall == call)
            {
                CurrentCall = null;
            }
        }

        if (v1Action != null)
        {
            await PushV1Async("CallSessionStateChanged", V1CallState(call, v1Action.Value, Sip));
        }

        await PushV2Async("callSessionStateChanged", V2CallState(call, v2State));
    }

    private async Task PushCallAsync(AgentCall call, int v1Action, int v2State)
    {
        await PushV1Async("CallSessionStateChanged", V1CallState(call, v1Action, Sip));
        await PushV2Async("callSessionStateChanged", V2CallState(call, v2State));
    }

    private Task PushV1Async(string operation, object data)
        => hub.Clients.Group(UserId).SendAsync("ServerNotification", new { Operation = operation, RequestData = data });

    private Task PushV2Async(string method, object data)
        => hub.Clients.Group("v2." + UserId).SendAsync(method, data);

    public object V1CallState(AgentCall call, int action, string primarySip, string? transferSourceSip = null) => new Dictionary<string, object?>
    {
        ["SessionId"] = call.Id,
        ["ScenarioId"] = call.Id,
        ["ConversationKey"] = call.Id,
        ["ConferenceAction"] = action,
        ["PrimaryAgentSIP"] = primarySip,
        ["TransferSourceSIP"] = transferSourceSip,
        ["TransferTargetUri"] = call.WarmTransferTarget,
        ["CallerUri"] = call.CallerNumber,
        ["CallerName"] = call.CallerName,
        ["CallerSIP"] = call.CallerNumber,
        ["QueueRef"] = call.QueueId,
        ["QueueName"] = call.QueueName,
        ["AgentRef"] = UserId,
        ["TenantId"] = Target,
        ["IsOutboundCall"] = call.IsOutbound,
        ["StartDate"] = call.StartDate.ToString("o"),
        ["CallStartDate"] = call.StartDate.ToString("o"),
        ["MessageDate"] = DateTime.UtcNow.ToString("o")
    };

    public object V2CallState(AgentCall call, int state) => new
    {
        id = call.Id,
        callId = call.Id,
        caller = new { id = call.CallerNumber, name = call.CallerNumber, contactInformation = call.CallerNumber }, // V2 reads caller.name as the identifier
        queueId = call.QueueId,
        queueName = call.QueueName,
        state,
        currentAgent = new { id = UserId, displayName = FullName, sip = Sip, type = PrimaryAgent },
        transferTarget = call.WarmTransferTarget == null ? null : new { name = call.WarmTransferTarget },
        startDate = call.StartDate.ToString("yyyy-MM-dd HH:mm:ss") + "Z",
        isAcceptedCall = state == V2Active,
        wasCallTransferred = false,
        callType = call.IsOutbound ? 1 : 0
    };

    /// <summary>The agent's current call as `GET v2/me/call` returns it.</summary>
    public object CallModel(AgentCall call) => new
    {
        id = call.Id,
        callId = call.Id,
        caller = new { id = call.CallerNumber, name = call.CallerNumber, sip = call.CallerNumber },
        queueId = call.QueueId,
        queueName = call.QueueName,
        state = call.OnHold ? V2Paused : V2Active,
        currentAgent = new { id = UserId, displayName = FullName, sip = Sip, type = PrimaryAgent },
        startDate = call.StartDate.ToString("yyyy-MM-dd HH:mm:ss") + "Z",
        isAcceptedCall = true
    };

    public static JsonSerializerOptions Json { get; } = new() { PropertyNamingPolicy = null };
}
