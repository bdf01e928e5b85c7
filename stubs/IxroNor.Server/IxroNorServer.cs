// Stands in for the IxroNor back-end (the maker's server, which commands gates and devices): the host. Run it with
// `dotnet run --project stubs/IxroNor.Server [--urls http://127.0.0.1:5080] [--HubName agentHub] [--Data file.json]`,
// or start it inside a test with `await IxroNorServer.StartAsync()` (a free port on 127.0.0.1).
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.SignalR;

namespace IxroNor.Server;

/// <summary>Operations the agent subscribes to (the agent's <c>EntityOperations</c>, sent as numbers).</summary>
public enum EntityChange
{
    Created,
    Updated,
    Deleted
}

public sealed class IxroNorServer : IAsyncDisposable
{
    public const string DefaultHubName = "agentHub";
    public const int DefaultPort = 5080;

    private readonly WebApplication _app;
    private readonly IHubContext<AgentHub> _hub;

    private IxroNorServer(WebApplication app, IxroNorStore store, string hubName, string baseUrl)
    {
        _app = app;
        _hub = app.Services.GetRequiredService<IHubContext<AgentHub>>();
        Store = store;
        HubName = hubName;
        BaseUrl = baseUrl;
    }

    /// <summary>For example http://127.0.0.1:41234 (what the agent's ServiceUrl is set to).</summary>
    public string BaseUrl { get; }

    public Uri BaseUri => new(BaseUrl);

    public string HubName { get; }

    public string HubUrl => $"{BaseUrl}/signalr/{HubName}";

    public IxroNorStore Store { get; }

    /// <summary>Requests received under /api, oldest first.</summary>
    public IReadOnlyList<ReceivedRequest> Requests => Store.Requests.ToList();

    /// <summary>Hub methods the agents invoked (and their connects), oldest first.</summary>
    public IReadOnlyList<HubCall> HubCalls => Store.HubCalls.ToList();

    /// <summary>The last request whose path ends with <paramref name="pathEnd"/> (e.g. "Incident/WrapupAndSave").</summary>
    public ReceivedRequest? LastRequest(string pathEnd) => Requests.LastOrDefault(r => r.Path.EndsWith(pathEnd, StringComparison.OrdinalIgnoreCase));

    public static Task<IxroNorServer> StartAsync(int port = 0, string hubName = DefaultHubName, string? dataPath = null) =>
        StartAsync(port, hubName, dataPath, []);

    public static async Task Main(string[] args)
    {
        await using var server = await StartAsync(DefaultPort, DefaultHubName, null, args);
        Console.WriteLine($"IxroNor stand-in server on {server.BaseUrl} (hub {server.HubUrl}). Ctrl+C stops it.");
        await server._app.WaitForShutdownAsync();
    }

    private static async Task<IxroNorServer> StartAsync(int port, string hubName, string? dataPath, string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = typeof(IxroNorServer).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory
        });
        if (args.Length == 0 || string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        }

        hubName = builder.Configuration["HubName"] ?? hubName;
        var store = IxroNorStore.Load(builder.Configuration["Data"] ?? dataPath);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton(store);
        builder.Services.AddSignalR();

        var app = builder.Build();
        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/api"))
            {
                await RecordAsync(store, context);
            }

            await next();
        });
        app.MapHub<AgentHub>($"/signalr/{hubName}");
        ApiRoutes.Map(app.MapGroup("/api"), store);
        app.MapGet("/stand-in/saved/{kind}", (string kind) => Results.Json(new JsonArray(store.Saved(kind).Select(JsonNode (r) => r).ToArray())));
        app.MapGet("/stand-in/requests", () => Results.Json(store.Requests.ToList()));
        // Hub pushes for a stand-in run as a program: a hub message to every agent, a table change, the customer configuration.
        IxroNorServer? server = null;
        app.MapPost("/stand-in/push/{method}", async (string method, JsonObject? body) =>
            await server!.PushAsync(method, body ?? new JsonObject()));
        app.MapPost("/stand-in/entity/{entityType}/{operation}", async (string entityType, EntityChange operation, JsonObject entity) =>
            Results.Json(new { version = await server!.ChangeEntityAsync(entityType, operation, entity) }));
        app.MapPost("/stand-in/customer-config", async (JsonObject config) => await server!.ChangeCustomerConfigAsync(config));

        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return server = new IxroNorServer(app, store, hubName, address.Replace("://localhost", "://127.0.0.1").TrimEnd('/'));
    }

    private static async Task RecordAsync(IxroNorStore store, HttpContext context)
    {
        var request = context.Request;
        string body;
        if (request.ContentType?.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) == true)
        {
            body = $"[multipart, {request.ContentLength} bytes]";
        }
        else
        {
            request.EnableBuffering();
            using var reader = new StreamReader(request.Body, Encoding.UTF8, leaveOpen: true);
            body = await reader.ReadToEndAsync();
            request.Body.Position = 0;
        }

        context.Items["body"] = body;
        var headers = request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString(), StringComparer.OrdinalIgnoreCase);
        store.Requests.Enqueue(new ReceivedRequest(request.Method, request.Path.Value ?? string.Empty, request.QueryString.Value ?? string.Empty, request.ContentType, headers, body));
    }

    /// <summary>Sends a hub message to every connected agent, e.g. ("LogLevelChangedEvent", new { logLevel = 2 }),
    /// ("IncomingCall", payload), ("VoiceBotStreamEvent", payload), ("PasswordChangedEvent", new { }).</summary>
    public Task PushAsync(string method, params object?[] args) => _hub.Clients.All.SendCoreAsync(method, args);

    /// <summary>Sends a hub message to one connection (ids in <see cref="IxroNorStore.Connections"/>).</summary>
    public Task PushToAsync(string connectionId, string method, params object?[] args) => _hub.Clients.Client(connectionId).SendCoreAsync(method, args);

    /// <summary>Changes a table (Lot, Lane, Issue…) and sends DatabaseChangedEvent to the agents subscribed to it; returns the new version.</summary>
    public async Task<long> ChangeEntityAsync(string entityType, EntityChange operation, JsonObject entity)
    {
        var version = operation == EntityChange.Deleted ? Store.Delete(entityType, IxroNorStore.Id(entity)) : Store.Upsert(entityType, entity);
        await _hub.Clients.Group(AgentHub.DatabaseGroup(entityType)).SendAsync("DatabaseChangedEvent", new JsonObject
        {
            ["operation"] = (int)operation,
            ["type"] = entityType,
            ["entity"] = entity.DeepClone(),
            ["version"] = version
        });
        return version;
    }

    /// <summary>Replaces the customer configuration and sends CustomerConfigChangedEvent.</summary>
    public Task ChangeCustomerConfigAsync(JsonObject config)
    {
        Store.SetSection("customerConfig", config);
        return PushAsync("CustomerConfigChangedEvent", new JsonObject { ["config"] = config.DeepClone() });
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
