// Stand-in for the CC4All contact-centre server: the V1 (`/v1/…`) and V2 (`/v2/…`) REST routes that the IxroNor
// Agent's CC4All client calls (under `/api`, the CallCenterApiUrl), the SignalR hub at `/signalr`,
// and `/sim/…` routes that play the caller's side. Listens on 127.0.0.1 only.
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CC4All.Server;

public static class Cc4AllServer
{
    /// <summary>Builds the server on 127.0.0.1:<paramref name="port"/> (0 picks a free port).</summary>
    public static WebApplication Build(int port = 0)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton<ContactCentre>();
        builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.PropertyNamingPolicy = null);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

        var app = builder.Build();
        app.MapHub<NotificationHub>("/signalr");
        MapRoutes(app.MapGroup("/api"));
        MapSimulation(app.MapGroup("/sim"));
        return app;
    }

    /// <summary>Builds and starts the server; <see cref="BaseUrl"/> gives its address.</summary>
    public static async Task<WebApplication> StartAsync(int port = 0)
    {
        var app = Build(port);
        await app.StartAsync();
        return app;
    }

    public static string BaseUrl(WebApplication app)
        => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/');

    public static ContactCentre Centre(WebApplication app) => app.Services.GetRequiredService<ContactCentre>();

    private static void MapRoutes(IEndpointRouteBuilder root)
    {
        root.MapPost("/v1/user/sign-in-azure-ad", (ContactCentre c, SignInRequest r) => SignIn(c, r, v2: false));
        root.MapPost("/v2/me/account/signIn", (ContactCentre c, SignInRequest r) => SignIn(c, r, v2: true));

        var v1 = root.MapGroup("/v1").AddEndpointFilter(Authorize);
        var v2 = root.MapGroup("/v2").AddEndpointFilter(Authorize);

        // Presence
        v1.MapPost("/presence/change-presence", async (ContactCentre c, JsonElement r) =>
        {
            await c.SetPresenceAsync(Str(r, "Status"), Str(r, "Note"));
            return Results.Ok();
        });
        v1.MapPost("/presence/get-current-presence", (ContactCentre c) => Results.Ok(Presence(c)));
        v2.MapPost("/me/presence", async (ContactCentre c, JsonElement r) =>
        {
            await c.SetPresenceAsync(Str(r, "presence"), Str(r, "note"));
            return Results.Ok();
        });
        v2.MapGet("/me/presence", (ContactCentre c) => Results.Ok(Presence(c)));

        // Queues, endpoints, contacts
        var queue = new { QueueRef = ContactCentre.QueueId, QueueName = "Parking help desk", IsAttached = true, CanJoin = true, IsOperator = true, IsSupervisor = false };
        var endpoint = new { EndpointID = ContactCentre.EndpointId, EndpointSipUri = "sip:helpdesk@cc4all.local", DisplayValue = "Help desk", EndpointPhoneNumber = "+15550100", ObjectId = ContactCentre.EndpointId, QueueRef = ContactCentre.QueueId };
        v1.MapGet("/call-center/get-queues", () => Results.Ok(new[] { queue }));
        v2.MapGet("/me/voice/queues", () => Results.Ok(new[] { queue }));
        v1.MapPost("/agent-queues/get-endpoint-list-for-agent", () => Results.Ok(new[] { endpoint }));
        v2.MapGet("/me/call/endpoints", () => Results.Ok(new[] { endpoint }));
        v1.MapPost("/user/get-contacts", (JsonElement r) =>
        {
            var page = Contacts(Str(r, "Keyword"), Int(r, "Start") * Int(r, "Size"), Int(r, "Size"), out var total);
            return Results.Ok(new { PageIndex = Int(r, "Start"), PageSize = Int(r, "Size"), Count = total, ResultList = page });
        });
        v2.MapPost("/me/contacts/list", (JsonElement r) =>
        {
            var size = Int(r, "pageSize");
            var page = Contacts(Str(r, "filter"), Int(r, "pageNumber") * size, size, out var total);
            return Results.Ok(new { TotalCount = total, Items = page });
        });

        // Calls
        v1.MapPost("/call-center/outgoing-call", async (ContactCentre c, JsonElement r) => await Outbound(c, Str(r, "Target")));
        v2.MapPost("/me/call/outbound", async (ContactCentre c, JsonElement r) => await Outbound(c, Str(r, "Target")));
        v2.MapGet("/me/call", (ContactCentre c) => c.CurrentCall is { } call ? Results.Ok(c.CallModel(call)) : Results.NotFound());
        v1.MapPost("/call-center/put-call-on-hold", async (ContactCentre c, JsonElement r) => Done(await c.HoldAsync(Str(r, "ScenarioId"), true)));
        v1.MapPost("/call-center/resume-call", async (ContactCentre c, JsonElement r) => Done(await c.HoldAsync(Str(r, "ScenarioId"), false)));
        v2.MapPost("/me/call/pause", async (ContactCentre c) => Done(await c.HoldAsync(null, true)));
        v2.MapPost("/me/call/resume", async (ContactCentre c) => Done(await c.HoldAsync(null, false)));
        v1.MapPost("/call-center/hang-up-call", async (ContactCentre c, JsonElement r) => Done(await c.HangUpAsync(Str(r, "ScenarioId"))));
        v2.MapPost("/me/call/terminate", async (ContactCentre c) => Done(await c.HangUpAsync(null)));
        v1.MapPost("/call-center/eject-from-meeting", (ContactCentre c, JsonElement r) => Done(c.FindCall(Str(r, "ScenarioId")) != null));
        v2.MapPost("/supervisors/voice/monitoring/stop", (ContactCentre c, JsonElement r) => Done(c.FindCall(Str(r, "ScenarioId")) != null));
        v1.MapPost("/call-center/send-tone", (ContactCentre c, JsonElement r) => Done(c.SendTone(Str(r, "ScenarioId"), Str(r, "Tone"))));
        v2.MapPost("/me/call/tone", async (ContactCentre c, HttpRequest req) => Done(c.SendTone(null, await StringBody(req))));

        // Transfers: V1 names the call in a CallControlExtendedRequest, V2 acts on the agent's current call.
        v1.MapPost("/call-center/cold-transfer", async (ContactCentre c, JsonElement r) => Transfer(await c.ColdTransferAsync(Str(r, "ScenarioId"), Str(r, "TransferTarget"))));
        v2.MapPost("/me/call/coldtransferagent", async (ContactCentre c, HttpRequest req) => Transfer(await c.ColdTransferAsync(null, await StringBody(req))));
        foreach (var (v1Step, v2Step) in new[] { ("start", "start"), ("cancel", "cancel"), ("finalize", "finalize"), ("consult-caller", "consultcaller"), ("consult-agent", "consultagent") })
        {
            v1.MapPost("/call-center/warm-transfer-" + v1Step, async (ContactCentre c, JsonElement r)
                => Transfer(await c.WarmTransferAsync(v2Step, Str(r, "ScenarioId"), Str(r, "TransferTarget"))));
            v2.MapPost("/me/call/warmtransfer/" + v2Step, async (ContactCentre c, HttpRequest req)
                => Transfer(await c.WarmTransferAsync(v2Step, null, await StringBody(req))));
        }

        // Call data
        v1.MapPost("/call-center/get-agent-call-session", (ContactCentre c) =>
            c.CurrentCall is { } call ? Results.Json(c.V1CallState(call, 0, ContactCentre.Sip), ContactCentre.Json) : Results.NotFound());
        v1.MapGet("/call-center/get-variables", (ContactCentre c, string? sessionId) =>
            c.History.Concat(c.CurrentCall == null ? [] : [c.CurrentCall]).FirstOrDefault(x => x.Id == sessionId) is { } call ? Results.Ok(Variables(call)) : Results.NotFound());
        v2.MapGet("/me/call/workflowVariables", (ContactCentre c) => c.CurrentCall is { } call ? Results.Ok(Variables(call)) : Results.NotFound());
        v1.MapPost("/reporting/calls/history", (ContactCentre c, JsonElement r) =>
        {
            var calls = Page(c.History, Int(r, "PageNumber"), Int(r, "PageSize"));
            return Results.Ok(new
            {
                TotalCount = c.History.Count,
                Items = calls.Select(x => new { x.Id, ContactId = x.CallerNumber, ContactName = x.CallerName, ContactNumber = x.CallerNumber, x.QueueId, SessionId = x.Id, x.QueueName, Handled = true, CallTime = x.StartDate, CallTimeEnd = x.EndDate, IsIncomingCall = !x.IsOutbound, IsMissing = false, IsCallback = false })
            });
        });
        v2.MapPost("/me/history/interactions", (ContactCentre c, JsonElement r) =>
        {
            var calls = Page(c.History, Int(r, "pageNumber") + 1, Int(r, "pageSize"));
            return Results.Ok(new
            {
                TotalCount = c.History.Count,
                Items = calls.Select(x => new { id = x.Id, interactionId = x.Id, queueId = x.QueueId, queueName = x.QueueName, name = x.CallerName, contactInfo = x.CallerNumber, isHandled = true, isInboundInteraction = !x.IsOutbound, arrivalTime = x.StartDate, endTime = x.EndDate, isColdTransferred = x.TransferredTo != null && x.WarmTransferTarget == null, isWarmTransferred = x.WarmTransferTarget != null, agentName = ContactCentre.FullName })
            });
        });
        v1.MapPost("/call-center/get-waiting-media-by-agent", () => Results.Ok(Array.Empty<object>()));
        v2.MapGet("/me/interactions", (ContactCentre c) => Results.Ok(new
        {
            waiting = Array.Empty<object>(),
            active = c.CurrentCall is { } call ? new[] { new { id = call.Id, scenarioId = call.Id, name = call.CallerName, contactInformation = call.CallerNumber, wasTransferred = false } } : []
        }));
    }

    private static void MapSimulation(RouteGroupBuilder sim)
    {
        sim.MapPost("/call", async (ContactCentre c, JsonElement? r) =>
        {
            var name = r is { ValueKind: JsonValueKind.Object } o ? Str(o, "CallerName") : null;
            var number = r is { ValueKind: JsonValueKind.Object } p ? Str(p, "CallerNumber") : null;
            var call = await c.RingAsync(name ?? "Lane 2 intercom", number ?? "+15550123", noodoeId: r is { } n ? Str(n, "NoodoeID") : null);
            return Results.Ok(new { call.Id });
        });
        sim.MapPost("/call/caller-left", async (ContactCentre c) => Done(await c.CallerLeftAsync()));
        sim.MapGet("/state", (ContactCentre c) => Results.Ok(new { c.Availability, c.Note, c.CurrentCall, c.History, c.Operations, Rooms = c.JoinedRooms.Keys }));
    }

    private static async ValueTask<object?> Authorize(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        var centre = context.HttpContext.RequestServices.GetRequiredService<ContactCentre>();
        return centre.IsAuthorized(context.HttpContext.Request.Headers.Authorization) ? await next(context) : Results.Unauthorized();
    }

    private static IResult SignIn(ContactCentre c, SignInRequest r, bool v2)
    {
        var jwt = c.SignIn(r.Token, r.Target);
        if (jwt == null)
        {
            return Results.Unauthorized();
        }

        return v2
            ? Results.Ok(new { data = new { userId = ContactCentre.UserId, jwt, sip = ContactCentre.Sip, fullName = ContactCentre.FullName, username = ContactCentre.Sip }, result = 0 })
            : Results.Ok(new { Data = new { UserId = ContactCentre.UserId, JWT = jwt, SIP = ContactCentre.Sip, FullName = ContactCentre.FullName, Username = ContactCentre.Sip, TenantId = r.Target, IsLoggedIn = true }, Result = 0 });
    }

    private static object Presence(ContactCentre c)
        => new { Id = ContactCentre.UserId, c.Availability, c.Activity, UpdatedAt = c.PresenceUpdatedAt };

    private static async Task<IResult> Outbound(ContactCentre c, string? target)
    {
        if (string.IsNullOrEmpty(target) || c.CurrentCall != null)
        {
            return Results.BadRequest();
        }

        await c.RingAsync(target, target, outbound: true);
        return Results.Ok();
    }

    private static IResult Done(bool ok) => ok ? Results.Ok() : Results.NotFound();

    private static IResult Transfer(bool started) => Results.Ok(new { TransferStarted = started, ContactNotFound = !started });

    private static object Variables(AgentCall call) => new Dictionary<string, object?>
    {
        ["caller_id"] = call.CallerNumber,
        ["caller_name"] = call.CallerName,
        ["caller_number"] = call.CallerNumber,
        ["call_sessionid"] = call.Id,
        ["queue_name"] = call.QueueName,
        ["queue_id"] = call.QueueId,
        ["agent_name"] = ContactCentre.FullName,
        ["endpoint_phonenumber"] = "+15550100",
        ["NoodoeID"] = call.NoodoeId
    }.Where(v => v.Value != null).ToDictionary();

    private static readonly string[] People = ["Supervisor Night", "Agent Two", "Lot Manager"];

    private static List<object> Contacts(string? keyword, int start, int size, out int total)
    {
        var matches = People.Where(p => string.IsNullOrEmpty(keyword) || p.Contains(keyword, StringComparison.OrdinalIgnoreCase)).ToList();
        total = matches.Count;
        return matches.Skip(start).Take(size <= 0 ? 100 : size).Select(p => (object)new
        {
            Id = p.Replace(' ', '-').ToLowerInvariant(),
            DisplayName = p,
            UserPrincipalName = p.Replace(' ', '.').ToLowerInvariant() + "@cc4all.local",
            QueueIds = new[] { ContactCentre.QueueId }
        }).ToList();
    }

    private static List<AgentCall> Page(List<AgentCall> calls, int pageNumber, int pageSize)
        => calls.Skip(Math.Max(pageNumber - 1, 0) * pageSize).Take(pageSize <= 0 ? 25 : pageSize).ToList();

    private static async Task<string?> StringBody(HttpRequest request)
    {
        var text = await new StreamReader(request.Body).ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonSerializer.Deserialize<string>(text);
    }

    private static string? Str(JsonElement e, string name)
    {
        if (e.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var p in e.EnumerateObject())
        {
            if (p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.ValueKind == JsonValueKind.Null ? null : p.Value.GetRawText();
            }
        }

        return null;
    }

    private static int Int(JsonElement e, string name) => int.TryParse(Str(e, name), out var v) ? v : 0;

    public record SignInRequest(string? Token, string? Target);
}
