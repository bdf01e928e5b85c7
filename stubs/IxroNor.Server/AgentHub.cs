// Stands in for the IxroNor back-end (the maker's server, which commands gates and devices): the SignalR hub the agent
// connects to at /signalr/{HubName}. It takes the methods the agent invokes (database-change subscriptions, WebRTC
// signalling) and tells the other agents when one connects; tests push the other server-to-agent messages.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace IxroNor.Server;

public sealed class AgentHub(IxroNorStore store) : Hub
{
    public const string AgentGroup = "Agent";

    public static string DatabaseGroup(string entityType) => "db:" + entityType.ToLowerInvariant();

    public override async Task OnConnectedAsync()
    {
        var headers = Context.GetHttpContext()?.Request.Headers;
        string Header(string name) => WebUtility.HtmlDecode(headers?[name].ToString() ?? string.Empty);

        var info = new JsonObject
        {
            ["connectionId"] = Context.ConnectionId,
            ["connectionTime"] = DateTime.UtcNow,
            ["computerName"] = Header("ComputerName"),
            ["osVersion"] = Header("OSVersion"),
            ["ipAddress"] = Context.GetHttpContext()?.Connection.RemoteIpAddress?.ToString(),
            ["architecture"] = Header("Architecture"),
            ["version"] = Header("Version"),
            ["skypeLogin"] = Header("SkypeLogin"),
            ["skypeDisplayName"] = Header("SkypeDisplayName"),
            ["windowsUserName"] = Header("WindowsUserName"),
            ["windowsUserDomain"] = Header("WindowsUserDomain"),
            ["userName"] = Header("Username"),
            ["sessionId"] = Header("x-ss-id"),
            ["clientKind"] = Header("ClientType")
        };

        store.Connections[Context.ConnectionId] = info;
        Record("Connected", info.DeepClone());

        if (string.Equals((string?)info["clientKind"], AgentGroup, StringComparison.OrdinalIgnoreCase))
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, AgentGroup);
            await Clients.OthersInGroup(AgentGroup).SendAsync("AgentConnectedEvent", new JsonObject { ["agentInfo"] = info.DeepClone() });
        }
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        store.Connections.TryRemove(Context.ConnectionId, out _);
        Record("Disconnected");
        return Task.CompletedTask;
    }

    public Task DatabaseChangesSubscribeEvent(JsonElement e)
    {
        Record(nameof(DatabaseChangesSubscribeEvent), JsonNode.Parse(e.GetRawText()));
        return Groups.AddToGroupAsync(Context.ConnectionId, DatabaseGroup(EntityType(e)));
    }

    public Task DatabaseChangesUnsubscribeEvent(JsonElement e)
    {
        Record(nameof(DatabaseChangesUnsubscribeEvent), JsonNode.Parse(e.GetRawText()));
        return Groups.RemoveFromGroupAsync(Context.ConnectionId, DatabaseGroup(EntityType(e)));
    }

    public void RegisterParticipant(string participantId) => Record(nameof(RegisterParticipant), participantId);

    public void UnregisterParticipant() => Record(nameof(UnregisterParticipant));

    public void AcceptCall(string callId) => Record(nameof(AcceptCall), callId);

    public void RejectCall(string callId) => Record(nameof(RejectCall), callId);

    public void EndCall(string callId) => Record(nameof(EndCall), callId);

    public void SendOffer(string callId, string sdp) => Record(nameof(SendOffer), callId, sdp);

    public void SendAnswer(string callId, string sdp) => Record(nameof(SendAnswer), callId, sdp);

    public void SendIceCandidate(string callId, string candidate, string? sdpMid, int sdpMLineIndex, string? usernameFragment) =>
        Record(nameof(SendIceCandidate), callId, candidate, sdpMid, sdpMLineIndex, usernameFragment);

    private static string EntityType(JsonElement e) =>
        (e.TryGetProperty("entityType", out var t) || e.TryGetProperty("EntityType", out t)) ? t.ToString() : string.Empty;

    private void Record(string method, params JsonNode?[] args) => store.HubCalls.Enqueue(new HubCall(Context.ConnectionId, method, args));
}
