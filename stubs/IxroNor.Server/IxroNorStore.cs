// Stands in for the IxroNor back-end (the maker's server, which commands gates and devices): its in-memory store,
// seeded from Data/ixronor-data.json, keeping what the agent saves and the requests and hub calls it received.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace IxroNor.Server;

/// <summary>A request the server received (body as text; multipart bodies are summarised).</summary>
public sealed record ReceivedRequest(string Method, string Path, string Query, string? ContentType, IReadOnlyDictionary<string, string> Headers, string Body)
{
    public JsonNode? Json => string.IsNullOrWhiteSpace(Body) || ContentType?.Contains("json", StringComparison.OrdinalIgnoreCase) != true ? null : JsonNode.Parse(Body);
}

/// <summary>A hub method an agent invoked (arguments as JSON).</summary>
public sealed record HubCall(string ConnectionId, string Method, IReadOnlyList<JsonNode?> Args);

public sealed class IxroNorStore
{
    /// <summary>Property names are matched case-insensitively (the agent's serialiser mixes camelCase and names like "AgentSIP").</summary>
    public static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };

    private static readonly JsonDocumentOptions ReadOptions = new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

    private readonly object _gate = new();
    private readonly JsonObject _data;
    private readonly Dictionary<string, List<JsonObject>> _tables = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, long> _versions = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, List<JsonObject>> _saved = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, JsonObject> _sessions = new();

    public ConcurrentQueue<ReceivedRequest> Requests { get; } = new();
    public ConcurrentQueue<HubCall> HubCalls { get; } = new();

    /// <summary>Connected hub clients by connection id (what their headers said).</summary>
    public ConcurrentDictionary<string, JsonObject> Connections { get; } = new();

    /// <summary>The call-centre type `IsServiceRunning` reports (a CCType name).</summary>
    public string CallCenterType { get; set; }

    public IxroNorStore(string json)
    {
        _data = JsonNode.Parse(json, NodeOptions, ReadOptions)!.AsObject();
        foreach (var (name, rows) in _data["tables"]!.AsObject())
        {
            _tables[name] = rows!.AsArray().Select(r => r!.AsObject().DeepClone().AsObject()).ToList();
            _versions[name] = 1;
        }

        CallCenterType = (string?)_data["service"]?["callCenterType"] ?? "IxroNor";
    }

    public static IxroNorStore Load(string? path = null)
    {
        if (path is not null)
        {
            return new IxroNorStore(File.ReadAllText(path));
        }

        using var stream = typeof(IxroNorStore).Assembly.GetManifestResourceStream("IxroNor.Server.Data.json")!;
        return new IxroNorStore(new StreamReader(stream).ReadToEnd());
    }

    /// <summary>A copy of a seeded section other than the tables ("customerConfig", "noodoe", …), or a path in it ("noodoe.tariffs").</summary>
    public JsonNode? Section(string path)
    {
        lock (_gate)
        {
            JsonNode? node = _data;
            foreach (var part in path.Split('.'))
            {
                node = node is JsonObject o && o.TryGetPropertyValue(part, out var next) ? next : null;
            }

            return node?.DeepClone();
        }
    }

    /// <summary>Copies of the objects in a seeded list ("inex", "noodoe.stations", …); empty when there is none.</summary>
    public List<JsonObject> Rows(string path) => Section(path) is JsonArray rows ? rows.OfType<JsonObject>().ToList() : [];

    /// <summary>Replaces a seeded section (tests change what the server answers).</summary>
    public void SetSection(string name, JsonNode? value)
    {
        lock (_gate)
        {
            _data[name] = value?.DeepClone();
        }
    }

    /// <summary>Copies of a table's rows (tables are named after entity types: Lot, Lane, Issue…).</summary>
    public List<JsonObject> Table(string name)
    {
        lock (_gate)
        {
            return _tables.TryGetValue(name, out var rows) ? rows.Select(r => r.DeepClone().AsObject()).ToList() : [];
        }
    }

    public JsonObject? Find(string table, long id) => Table(table).FirstOrDefault(r => Id(r) == id);

    public long Version(string table)
    {
        lock (_gate)
        {
            return _versions.GetValueOrDefault(table);
        }
    }

    /// <summary>Adds or replaces a row by id (a new id when it has none); returns the table's new version.</summary>
    public long Upsert(string table, JsonObject entity)
    {
        lock (_gate)
        {
            var rows = _tables.TryGetValue(table, out var existing) ? existing : _tables[table] = [];
            var id = Id(entity);
            if (id == 0)
            {
                id = rows.Count == 0 ? 1 : rows.Max(Id) + 1;
                entity["id"] = id;
            }

            rows.RemoveAll(r => Id(r) == id);
            rows.Add(entity.DeepClone().AsObject());
            return _versions[table] = _versions.GetValueOrDefault(table) + 1;
        }
    }

    /// <summary>Removes a row; returns the table's new version.</summary>
    public long Delete(string table, long id)
    {
        lock (_gate)
        {
            if (_tables.TryGetValue(table, out var rows))
            {
                rows.RemoveAll(r => Id(r) == id);
            }

            return _versions[table] = _versions.GetValueOrDefault(table) + 1;
        }
    }

    /// <summary>Keeps something the agent sent (kinds: notes, receipts, tickets, sms, videos, revenueCommands, dtmf, …).</summary>
    public JsonObject Save(string kind, JsonObject record)
    {
        lock (_gate)
        {
            var list = _saved.TryGetValue(kind, out var existing) ? existing : _saved[kind] = [];
            record["savedId"] = list.Count + 1;
            record["savedAt"] = DateTimeOffset.UtcNow;
            list.Add(record.DeepClone().AsObject());
            return record;
        }
    }

    public List<JsonObject> Saved(string kind)
    {
        lock (_gate)
        {
            return _saved.TryGetValue(kind, out var list) ? list.Select(r => r.DeepClone().AsObject()).ToList() : [];
        }
    }

    public IReadOnlyCollection<string> SavedKinds
    {
        get
        {
            lock (_gate)
            {
                return _saved.Keys.ToList();
            }
        }
    }

    public JsonObject? User(string? username) =>
        _data["users"]!.AsArray().Select(u => u!.AsObject()).FirstOrDefault(u => string.Equals((string?)u["username"], username, StringComparison.OrdinalIgnoreCase))?.DeepClone().AsObject();

    public JsonObject? FirstUser() => _data["users"]!.AsArray().FirstOrDefault()?.DeepClone().AsObject();

    public string OpenSession(JsonObject user)
    {
        var sessionId = Guid.NewGuid().ToString("N");
        _sessions[sessionId] = user;
        return sessionId;
    }

    public JsonObject? SessionUser(string? sessionId) => sessionId is not null && _sessions.TryGetValue(sessionId, out var user) ? user.DeepClone().AsObject() : null;

    public bool CloseSession(string? sessionId) => sessionId is not null && _sessions.TryRemove(sessionId, out _);

    public IReadOnlyCollection<string> Sessions => _sessions.Keys.ToList();

    public static long Id(JsonNode? row) => row?["id"] is JsonValue v && long.TryParse(v.ToJsonString().Trim('"'), out var id) ? id : 0;
}
