// Stands in for the IxroNor back-end (the maker's server, which commands gates and devices): the REST routes under
// /api that the agent's IxroNorClient calls, answered from the in-memory store. Revenue-control look-ups are answered
// from the data by the key the agent sends, other commands from the request (no gate is moved); what the agent saves
// is kept and can be listed back.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace IxroNor.Server;

internal static class ApiRoutes
{
    private static readonly string[] RevenueCommands =
        ["OpenGate", "CloseGate", "SetPrice", "EjectTicket", "SwallowTicket", "ShowTicketInfo", "SetLostTicket", "ValidateTicket", "ExecuteAction"];

    public static void Map(RouteGroupBuilder api, IxroNorStore store)
    {
        // Service health, sign-in and sign-out.
        api.MapGet("IsServiceRunning", () => Reply(("lastCallApiDateTime", DateTimeOffset.UtcNow), ("callCenterType", store.CallCenterType)));
        api.MapMethods("auth/logout", ["GET", "POST"], (HttpContext c) => Reply(("loggedOut", store.CloseSession(Session(c)))));
        api.MapPost("auth/{provider}", (HttpContext c, string provider) =>
        {
            var user = store.FirstUser()!;
            if (string.IsNullOrWhiteSpace(Text(Body(c)["azureAccessToken"])))
            {
                return Fail(401, $"No access token for provider '{provider}'.");
            }

            return Reply(("userId", (long)user["id"]!), ("sessionId", store.OpenSession(user)), ("userName", Text(user["email"])), ("displayName", Text(user["username"])));
        });
        api.MapPost("Authentication/Authenticate", (HttpContext c) =>
        {
            var body = Body(c);
            var username = Text(body["username"]);
            if (username is null)
            {
                var sessionUser = store.SessionUser(Session(c));
                return sessionUser is null ? Reply(false, "IxroNor session has expired.") : SignedIn(sessionUser, Session(c)!);
            }

            var user = store.User(username);
            return user is null || Text(user["password"]) != Text(body["password"])
                ? Reply(false, "Invalid username or password.")
                : SignedIn(user, store.OpenSession(user));
        });
        api.MapPost("Authentication/Logout", (HttpContext c) => Reply(("loggedOut", store.CloseSession(Session(c)))));
        api.MapPost("IxroNorSipProvisioning/Agent/RequestPasswordReset", (HttpContext c) =>
        {
            var username = Text(Body(c)["username"]);
            if (store.User(username) is null)
            {
                return Fail(404, $"Unknown user '{username}'.");
            }

            store.Save("passwordResets", new JsonObject { ["username"] = username });
            return Reply();
        });

        // Locations.
        api.MapPost("Lot/List", (HttpContext c) => Collection(store, "Lot", Body(c)));
        api.MapPost("Lot/Lanes/List", (HttpContext c) => Collection(store, "Lane", Body(c)));
        api.MapMethods("Lot/IFrameTabs", ["GET", "POST"], (HttpContext c) => Collection(store, "LocationIFrameTab", Body(c)));
        api.MapGet("Lot/{id:long}/IFrameTabs", (long id) => ForLot(store, id, "iFrameTabs", "LocationIFrameTab"));
        api.MapGet("Lot/{id:long}/Contacts", (long id) => ForLot(store, id, "locationContacts", "LocationContact"));
        api.MapGet("Lot/{id:long}/Rates", (long id) => ForLot(store, id, "locationRates", "LocationRate"));

        // Rules and the wrap-up catalogue.
        api.MapGet("RuleSet", () => Collection(store, "RuleSet"));
        api.MapPost("Problems", (HttpContext c) => Collection(store, "Problem", Body(c), ProblemsWithIssues(store, _ => true)));
        api.MapGet("Problems", (long? fkLot, long? fkRuleSet) =>
            Collection(store, "Problem", null, ProblemsWithIssues(store, p => Text(p["isActive"]) == "true" && (fkRuleSet is null || Long(p["fkRuleSet"]) == fkRuleSet))));
        api.MapGet("Issues", () => Collection(store, "Issue"));
        api.MapGet("LotIssues", (long? lotId) => Collection(store, "LotIssue", null, store.Table("LotIssue").Where(i => lotId is null || Long(i["fkLot"]) == lotId).ToList()));
        api.MapGet("FieldSet", () => Collection(store, "Field"));
        api.MapGet("PowerAutomateIntegrations", () => Collection(store, "PowerAutomateIntegration"));
        api.MapPost("PowerAutomateIntegrations/Search", (HttpContext c) =>
        {
            var search = Body(c)["searchParams"] as JsonObject ?? [];
            var code = Text(search["code"]);
            if (store.Section($"powerAutomate.{code}") is not JsonArray rows)
            {
                return Reply(false, $"No Power Automate integration '{code}'.");
            }

            var text = Text(search["searchText"]) ?? string.Empty;
            var found = new JsonArray(rows.Where(r => r!.ToJsonString().Contains(text, StringComparison.OrdinalIgnoreCase)).Select(r => r!.DeepClone()).ToArray());
            return Reply(("searchResult", new JsonObject { ["callbackId"] = Text(search["callbackId"]), ["data"] = new JsonObject { ["text"] = found.ToJsonString() }.ToJsonString(), ["isError"] = false }));
        });
        api.MapGet("RepositoryVersion/{table}", (string table) => Reply(("tableName", table), ("version", store.Version(table))));

        // Call-centre configuration.
        api.MapPost("CallCenter/List", () => Collection(store, "CallCenter", extra: ("version", store.Version("CallCenter"))));
        api.MapPost("CallCenter/ParkonectCredentials", () => Collection(store, "ParkonectCredential"));
        api.MapMethods("CallCenter/MonitoringSettings", ["GET", "POST"], () => Collection(store, "MonitoringSettings"));
        api.MapGet("CallCenter/Settings", (HttpContext c) =>
        {
            var center = CallCenterOf(store, c);
            var reply = (JsonObject)(center["settings"]?.DeepClone() ?? new JsonObject());
            reply["success"] = true;
            reply["type"] = center["type"]?.DeepClone();
            return Results.Json(reply);
        });
        api.MapGet("RevenueControl/Manufacturers", () => Collection(store, "RevenueControl"));
        api.MapGet("Notification", () => Collection(store, "Notification"));
        api.MapGet("Tickets/Statuses", () => Collection(store, "TicketStatus"));
        api.MapGet("Region", () => Collection(store, "Region"));
        api.MapPost("Region/HierarchyList", (HttpContext c) =>
        {
            var regions = store.Table("Region");
            var list = new JsonArray();
            foreach (var rootId in (Body(c)["callCenterRegionIds"] as JsonArray ?? []).Select(Long))
            {
                var ids = new HashSet<long?> { rootId };
                for (var added = true; added;)
                {
                    added = regions.Where(r => ids.Contains(Long(r["fkParent"])) && ids.Add(Long(r["id"]))).ToList().Count > 0;
                }

                foreach (var region in regions.Where(r => ids.Contains(Long(r["id"]))))
                {
                    var item = region.DeepClone().AsObject();
                    item["hierarchyRootRegionId"] = rootId;
                    list.Add(item);
                }
            }

            return Reply(("regionsHierarchyList", list));
        });
        api.MapGet("CallCenterStatistics/AgentStatistic", () => Reply(("agentStatistic", store.Section("agentStatistic"))));
        api.MapPut("Tickets", (HttpContext c) =>
        {
            if (Body(c)["ticket"] is not JsonObject ticket)
            {
                return Fail(400, "A ticket is required.");
            }

            store.Upsert("Ticket", ticket);
            store.Save("tickets", ticket.DeepClone().AsObject());
            return Reply(("ticket", ticket));
        });

        // Incidents, notes, receipts, video, history.
        api.MapPost("Incident/WrapupAndSave", (HttpContext c) =>
        {
            var incident = Body(c);
            if (store.Find("Lot", Long(incident["fkLot"]) ?? 0) is null)
            {
                return Fail(400, $"Unknown lot {Text(incident["fkLot"])}.");
            }

            incident.Remove("id");
            var inQueue = Long(incident["inQueue"]) ?? 0;
            var duration = Long(incident["callDuration"]) ?? 0;
            var wrapup = Long(incident["wrapupDuration"]) ?? 0;
            incident["callTime"] = Text(incident["sessionIdTime"]) ?? Text(incident["hangupTime"]) ?? DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
            incident["hangup"] = incident["hangupTime"]?.DeepClone();
            incident["duration"] = duration;
            incident["wrapup"] = wrapup;
            incident["totalDuration"] = inQueue + duration + wrapup;
            if (string.IsNullOrEmpty(Text(incident["voiceBotConferenceId"])))
            {
                incident["voiceBotConferenceId"] = null;
            }

            store.Upsert("Incident", incident);
            return Reply(("incident", incident));
        });
        api.MapPost("Incident/UpdateNotes", (HttpContext c) =>
        {
            var body = Body(c);
            var incident = store.Find("Incident", Long(body["incidentId"]) ?? 0);
            if (incident is null)
            {
                return Fail(404, $"Incident {Text(body["incidentId"])} not found.");
            }

            incident["notes"] = Text(body["notes"]);
            store.Upsert("Incident", incident);
            store.Save("notes", body);
            return Reply();
        });
        api.MapPost("Incident/SendReceipt", (HttpContext c) =>
            Body(c)["receipt"] is JsonObject receipt ? Reply(("receipt", store.Save("receipts", receipt))) : Fail(400, "A receipt is required."));
        api.MapPost("VideoRecord", async (HttpContext c, long? incidentId, string? agentSip) =>
        {
            if (!c.Request.HasFormContentType)
            {
                return Fail(415, $"Expected multipart/form-data with the video in 'upload', got '{c.Request.ContentType}'.");
            }

            var file = (await c.Request.ReadFormAsync()).Files["upload"];
            if (file is null || incidentId is null)
            {
                return Fail(400, "IncidentId and a file named 'upload' are required.");
            }

            return Reply(("video", store.Save("videos", new JsonObject
            {
                ["incidentId"] = incidentId, ["agentSip"] = agentSip, ["fileName"] = file.FileName, ["contentType"] = file.ContentType, ["length"] = file.Length
            })));
        });
        api.MapPost("Reports/Generate", (HttpContext c) => History(store, Body(c)));

        // Revenue control: look-ups are answered from the data by their key, other commands from the request; no gate is moved.
        api.MapPost("RevenueControl/{command}", (HttpContext c, string command) => RevenueCommand(store, command, Body(c), Origin(c)));
        api.MapGet("RevenueControl/ValidationPriceList", (long lotId) =>
            Reply(("validationDiscounts", store.Section($"revenueControl.validationDiscounts.{lotId}") ?? new JsonArray())));
        api.MapGet("RevenueControl/Rates", (long lotId) => Reply(("rates", store.Section($"revenueControl.rates.{lotId}") ?? new JsonArray())));
        api.MapGet("RevenueControl/DataparkLane", (string? serviceUrl, long? laneId) =>
            string.IsNullOrEmpty(serviceUrl) || laneId is null
                ? Fail(400, "serviceUrl and laneId are required.")
                : Reply(("lane", store.Rows("revenueControl.dataparkLanes").FirstOrDefault(l => Long(l["laneId"]) == laneId))));
        // The lane display of an Amano One device, whose address GetImage answers (a blank placeholder image).
        api.MapGet("RevenueControl/AmanoOne/{lotId:long}/Devices/{deviceId}/Display", (long lotId, string deviceId) =>
            store.Rows("revenueControl.amanoOneDevices").FirstOrDefault(d => Long(d["lotId"]) == lotId && Same(d["deviceID"], deviceId)) is { } device
                ? Results.Bytes(Convert.FromBase64String(Text(device["display"])!), "image/png")
                : Fail(404, $"Device '{deviceId}' not found at lot {lotId}."));
        api.MapGet("RevenueControl/{vendor}/Actions", (string vendor) =>
            store.Section($"revenueControl.actions.{vendor}") is JsonArray actions ? Reply(("actions", actions)) : Fail(404, $"No actions for '{vendor}'."));

        // ParkingBase.
        api.MapGet("ParkingBase/Reservation", (HttpContext c, long lotId, int? limit, int? skip, DateTimeOffset? startDateTime, DateTimeOffset? endDateTime) =>
            Data(store, "parkingBase.reservations", r => Long(r["lotId"]) == lotId && Within(r["checkinTime"], startDateTime, endDateTime), skip, limit));
        api.MapGet("ParkingBase/Reservation/Search", (long lotId, string? licencePlate, string? phoneNumber, string? email, int? limit, int? skip) =>
            Data(store, "parkingBase.reservations", r => Long(r["lotId"]) == lotId && Has(r["vehicleInfo"]?["vehicleLicensePlate"], licencePlate)
                && Has(r["customerPhone"], phoneNumber) && Has(r["customerEmail"], email), skip, limit));
        api.MapGet("ParkingBase/MonthlyParker", (long lotId, string? phone, string? email, string? accountNumber, string? licensePlate) =>
            Data(store, "parkingBase.monthlyParkers", m => Long(m["lotId"]) == lotId && Has(m["phone"], phone) && Has(m["email"], email)
                && Has(m["accountNumber"], accountNumber) && Has(m["plate"], licensePlate)));
        api.MapGet("ParkingBase/Ticket", (long lotId, string? licensePlate, string? email, string? phone, string? name, string? ticketNumber) =>
            Data(store, "parkingBase.tickets", t => Long(t["lotId"]) == lotId && Has(t["plate"], licensePlate) && Has(t["email"], email)
                && Has(t["phone"], phone) && Has(t["name"], name) && Has(t["ticketNumber"], ticketNumber)));
        api.MapPut("ParkingBase/Reservation/ResetStatus", (HttpContext c) =>
            SavedIfFound(store, "parkingBaseResets", Body(c), "parkingBase.reservations", (r, b) => Text(r["reservationId"]) == Text(b["reservationCode"])));
        api.MapPost("ParkingBase/MonthlyParker/ResetPassBack", (HttpContext c) =>
            SavedIfFound(store, "parkingBasePassBacks", Body(c), "parkingBase.monthlyParkers", (m, b) => Text(m["accountId"]) == Text(b["accountId"])));

        // Third-party lookups.
        api.MapGet("Ocra/Reservation", (string? locationId) => Data(store, "ocra", r => Text(r["locationId"]) == locationId));
        api.MapGet("Mitte/PlannedUses", (string? facilityId) => Data(store, "mitte.plannedUses", p => Text(p["facilityId"]) == facilityId));
        api.MapGet("Mitte/Sessions", (string? facilityId) => Data(store, "mitte.sessions", s => Text(s["facilityId"]) == facilityId));
        api.MapGet("Parkchirp/Enforcements/{type}", (string type, string? facilityId) => Data(store, $"parkchirp.{type}", t => Text(t["facilityId"]) == facilityId));
        api.MapPost("Inex/Events", (HttpContext c) =>
        {
            var b = Body(c);
            var laneId = Long(b["laneId"]);
            var count = (int)(Long(b["count"]) ?? 0);
            return Data(store, "inex", e => Long(e["fkLot"]) == Long(b["lotId"]) && (laneId is null || Long(e["fkLane"]) == laneId)
                && Has(e["plateRead"], Text(b["licensePlateNumber"])), 0, count > 0 ? count : null);
        });
        api.MapPost("Inex/Events/Last", (HttpContext c) =>
        {
            var b = Body(c);
            var events = store.Rows("inex")
                .Where(e => Long(e["fkLot"]) == Long(b["lotId"]) && (Long(b["laneId"]) is not { } lane || Long(e["fkLane"]) == lane))
                .GroupBy(e => Long(e["fkLane"])).Select(g => g.OrderBy(e => Text(e["transactionTimestamp"])).Last().DeepClone());
            return Reply(("data", new JsonArray(events.ToArray())));
        });

        // EV charging (Noodoe).
        api.MapGet("noodoe/stations/{id}", (string id) => Station(store, id) is { } s ? Reply(("station", s)) : Fail(404, $"Station {id} not found."));
        api.MapGet("noodoe/stations/{id}/tariff", (string id) => store.Section($"noodoe.tariffs.{id}") is { } t ? Reply(("tariff", t)) : Fail(404, $"No tariff for {id}."));
        api.MapGet("noodoe/sites/{id}", (string id) =>
            store.Rows("noodoe.sites").FirstOrDefault(s => Text(s["siteID"]) == id) is { } site ? Reply(("site", site)) : Fail(404, $"Site {id} not found."));
        api.MapPost("noodoe/stations/{id}/commands/{command}", (HttpContext c, string id, string command) => NoodoeCommand(store, id, command, Body(c)));
        api.MapPut("noodoe/stations/{id}/settings/maintenanceMode", (HttpContext c, string id) => NoodoeCommand(store, id, "maintenanceMode", Body(c)));
        api.MapGet("noodoe/stations/{id}/chargeSessions", (string id) =>
        {
            var sessions = store.Rows("noodoe.chargeSessions").Where(s => Text(s["stationId"]) == id).Select(s => s.DeepClone()).ToArray();
            return Reply(("data", new JsonArray(sessions)), ("total", sessions.Length));
        });
        api.MapGet("noodoe/chargeSessions/{id}", (string id) =>
            store.Rows("noodoe.chargeSessions").FirstOrDefault(s => Text(s["chargeSessionID"]) == id) is { } s
                ? Reply(("chargeSession", s)) : Fail(404, $"Charge session {id} not found."));

        // Voice bot, voice platform, SMS, CC-Lite.
        api.MapGet("VoiceBotCall/FindConferenceId", (string? callerId) =>
            Conference(store, c => Text(c["callerId"]) == callerId) is { } conf ? Reply(("conferenceId", conf["conferenceId"]!.DeepClone())) : Fail(404, $"No conference for caller '{callerId}'."));
        api.MapPost("VoiceBotCall/IsConferenceExists", (HttpContext c) =>
        {
            var b = Body(c);
            return Reply(Conference(store, x => SameConference(x, b) && Text(x["accountId"]) == Text(b["accountId"])) is not null, null);
        });
        api.MapPost("VoiceBotCall/SendDtmf", (HttpContext c) =>
        {
            var b = Body(c);
            if (Conference(store, x => SameConference(x, b)) is null)
            {
                return Fail(404, $"Conference {Text(b["conferenceId"])} not found.");
            }

            store.Save("dtmf", b);
            return Reply();
        });
        api.MapPost("VoicePlatform/Location/{lotId:long}/Lane/{laneId:long}/OngoingCallDtmf", (long lotId, long laneId) =>
        {
            if (Long(store.Find("Lane", laneId)?["fkLot"]) != lotId)
            {
                return Fail(404, $"Lane {laneId} of lot {lotId} not found.");
            }

            store.Save("dtmf", new JsonObject { ["lotId"] = lotId, ["laneId"] = laneId });
            return Reply();
        });
        api.MapPost("sms", (HttpContext c) =>
        {
            var b = Body(c);
            if (string.IsNullOrWhiteSpace(Text(b["number"])) || string.IsNullOrWhiteSpace(Text(b["message"])))
            {
                return Fail(400, "A number and a message are required.");
            }

            return Reply(("sms", store.Save("sms", b)));
        });
        api.MapGet("CallCenter/Lite/SipData", (HttpContext c) =>
        {
            var reply = (JsonObject)(CallCenterOf(store, c)["sip"]?.DeepClone() ?? new JsonObject());
            reply["success"] = true;
            return Results.Json(reply);
        });
        api.MapPost("CallCenter/Lite/SetQueueStatus", (HttpContext c) => Reply(("saved", store.Save("callCenterLite", Body(c)))));
        api.MapPost("CallCenter/Lite/SetAgentStatus", (HttpContext c) => Reply(("saved", store.Save("callCenterLite", Body(c)))));

        // Video and WebRTC, customer configuration.
        api.MapGet("Axxon/Domains/{domainId:int}/Cameras/{cameraId}/Live", (HttpContext c, int domainId, string cameraId) =>
            Reply(("feedUrl", $"{Origin(c)}/feeds/axxon/{domainId}/{cameraId}/live")));
        api.MapGet("Axxon/Domains/{domainId:int}/Cameras/{cameraId}/Archive", (HttpContext c, int domainId, string cameraId, string? startDate, short? speed) =>
            DateTimeOffset.TryParse(startDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var start)
                ? Reply(("feedUrl", $"{Origin(c)}/feeds/axxon/{domainId}/{cameraId}/archive?start={Uri.EscapeDataString(start.ToString("O"))}&speed={speed ?? 1}"))
                : Fail(400, $"StartDate '{startDate}' is not a date."));
        api.MapGet("Axxon/Domains/{domainId:int}/Cameras/{cameraId}/LivePreview", () =>
            Results.Bytes(Convert.FromBase64String(Text(store.Section("axxon.previewPng"))!), "image/png"));
        api.MapGet("WebRtc/Settings", () =>
        {
            var reply = store.Section("webRtc")!.AsObject();
            reply["success"] = true;
            return Results.Json(reply);
        });
        api.MapGet("CustomerConfig", () => Reply(("data", store.Section("customerConfig"))));
    }

    private static IResult SignedIn(JsonObject user, string sessionId) =>
        Reply(("sessionId", sessionId), ("grmUserId", user["id"]!.DeepClone()), ("isGrmActive", true), ("email", Text(user["email"])));

    private static JsonObject CallCenterOf(IxroNorStore store, HttpContext c)
    {
        var user = store.SessionUser(Session(c)) ?? store.FirstUser()!;
        return store.Find("CallCenter", Long(user["callCenterId"]) ?? 0) ?? store.Table("CallCenter").First();
    }

    private static IResult ForLot(IxroNorStore store, long lotId, string key, string table) =>
        store.Find("Lot", lotId) is null
            ? Fail(404, $"Lot {lotId} not found.")
            : Reply((key, new JsonArray(store.Table(table).Where(r => Long(r["fkLot"]) == lotId).Select(JsonNode (r) => r).ToArray())));

    private static List<JsonObject> ProblemsWithIssues(IxroNorStore store, Func<JsonObject, bool> filter)
    {
        var issues = store.Table("Issue");
        var problems = store.Table("Problem").Where(filter).ToList();
        foreach (var problem in problems)
        {
            problem["issues"] = new JsonArray(issues.Where(i => Long(i["fkProblem"]) == Long(problem["id"])).Select(JsonNode (i) => i.DeepClone()).ToArray());
        }

        return problems;
    }

    private static IResult RevenueCommand(IxroNorStore store, string command, JsonObject request, string origin)
    {
        command = RevenueCommands.FirstOrDefault(c => c.Equals(command, StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
        var lot = store.Find("Lot", Long(request["lotId"]) ?? 0);
        var lane = store.Find("Lane", Long(request["laneId"]) ?? 0);
        var vendor = store.Find("RevenueControl", Long(lot?["fkRevenueControlManufacturer"]) ?? 0);
        var error = command.Length == 0 ? (404, "Unknown revenue-control command.")
            : lot is null ? (404, $"Lot {Text(request["lotId"])} not found.")
            : Long(request["laneId"]) is > 0 && Long(lane?["fkLot"]) != Long(lot["id"]) ? (404, $"Lane {Text(request["laneId"])} is not a lane of lot {Text(lot["id"])}.")
            : lot["revenueControlEnabled"]?.GetValue<bool>() != true || vendor is null ? (400, $"Revenue control is not enabled for lot {Text(lot["id"])}.")
            : vendor["can" + command]?.GetValue<bool>() != true ? (400, $"{Text(vendor["name"])} cannot {command}.")
            : (0, null);
        if (error.Item2 is not null)
        {
            return Fail(error.Item1, error.Item2);
        }

        var commandParams = request["commandParams"] as JsonObject;
        // The agent names the parameters' type in "__type" ("grm.service.model.RevenueControl.<TypeName>, GRM.Service.Model").
        var typeName = Text(commandParams?["typeName"]) ?? Text(commandParams?["__type"])?.Split(',')[0].Split('.')[^1];
        var action = Text(commandParams?["command"]) ?? Text(commandParams?["action"]);
        var content = store.Section($"revenueControl.actionResults.{typeName}:{action}") ?? store.Section($"revenueControl.actionResults.{typeName}");
        var found = commandParams is null ? null : Lookup(store, typeName, action, commandParams, lot!, lane, origin);
        store.Save("revenueCommands", new JsonObject { ["command"] = command, ["vendor"] = Text(vendor!["name"]), ["request"] = request.DeepClone() });

        var reply = new JsonObject
        {
            ["success"] = true,
            ["message"] = $"{command} done by {Text(vendor["name"])} at lot {Text(lot!["lotNumber"])} lane {Text(lane?["Lane_Number"]) ?? "-"}.",
            ["requestName"] = command,
            ["lotId"] = request["lotId"]?.DeepClone(),
            ["laneId"] = request["laneId"]?.DeepClone(),
            ["callId"] = request["callId"]?.DeepClone(),
            ["vendor"] = Text(vendor["name"]),
            ["commandParams"] = commandParams?.DeepClone(),
            ["responseContent"] = content?.ToJsonString(),
            ["dataJson"] = content?.ToJsonString()
        };
        foreach (var (key, value) in found ?? [])
        {
            reply[key] = value?.DeepClone();
        }

        return Results.Json(reply);
    }

    /// <summary>
    /// A revenue-control look-up answered from the data by the key the agent sends, as the reply fields its view-model reads
    /// (null when the command is no look-up). Only the lot's rows are searched; an unknown key finds nothing, or fails the command.
    /// </summary>
    private static JsonObject? Lookup(IxroNorStore store, string? typeName, string? action, JsonObject p, JsonObject lot, JsonObject? lane, string origin)
    {
        string? Key(string name) => Text(p[name] ?? p["values"]?[name] ?? p["parameters"]?[name]);
        List<JsonObject> Rows(string section, Func<JsonObject, bool> match) => store.Rows(section).Where(r => Long(r["lotId"]) == Long(lot["id"]) && match(r)).ToList();
        // Searches: the rows whose fields hold every value given; with none given, nothing (or the lot's whole list when asked).
        List<JsonObject> Search(string section, bool allWhenEmpty, params (string Field, string Key)[] criteria)
        {
            var given = criteria.Select(c => (c.Field, Value: Key(c.Key))).Where(c => !string.IsNullOrEmpty(c.Value)).ToList();
            return given.Count == 0 && !allWhenEmpty ? [] : Rows(section, r => given.All(c => Has(c.Field.Split('.').Aggregate((JsonNode?)r, (n, f) => n?[f]), c.Value)));
        }

        static JsonArray List(IEnumerable<JsonObject> rows) => new(rows.Select(r => r.DeepClone()).ToArray());
        static JsonObject Content(string? json) => new() { ["responseContent"] = json, ["dataJson"] = json };
        JsonObject NotFound(string what) => new() { ["success"] = false, ["message"] = $"{what} not found at lot {Text(lot["lotNumber"])}." };

        switch (typeName, action)
        {
            case ("TicketCommandParams", _): // Tiba and the plain form: one ticket number
                var tickets = Rows("revenueControl.tickets", t => Same(t["ticketNumber"], Key("ticket")));
                return new JsonObject { ["tickets"] = List(tickets), ["tibaTicket"] = List(tickets), ["ticketInfo"] = tickets.FirstOrDefault()?.DeepClone() };
            case ("FlashParcsShowTicketInfoCommandParams", _):
                return new JsonObject
                {
                    ["tickets"] = List(Search("revenueControl.tickets", false, ("ticketNumber", "ticket"), ("customerName", "firstName"), ("customerName", "lastName"),
                        ("phoneNumber", "mobileFirstSixDigits"), ("phoneNumber", "mobileLastFourDigits"), ("cardLastFourDigits", "cardLastFourDigits")))
                };
            case ("AmanoOneTicketSearchCommandParams", _): // the search term in the category's field: Ticket and ContractCredential the credential, Name the full name
                var category = Key("searchCategory") ?? "Ticket";
                string? Field(JsonObject r) => category.ToLowerInvariant() switch
                {
                    "ticket" or "contractcredential" => Text(r["credential"]),
                    "name" => $"{Text(r["firstName"])} {Text(r["lastName"])}",
                    _ => Value(r, category)
                };
                var term = Key("searchTerm");
                return new JsonObject
                {
                    ["collection"] = List(string.IsNullOrEmpty(term) ? [] : Rows("revenueControl.amanoOne", r => Field(r)?.Contains(term, StringComparison.OrdinalIgnoreCase) == true))
                };
            case ("AmanoOneExecuteActionCommandParams", "1"): // ChangeStatus: the access holder with the status asked for (nothing is changed)
                var holderId = Key("AccessHolderID");
                if (Rows("revenueControl.amanoOne", r => Same(r["accessHolderId"], holderId)).FirstOrDefault() is not { } holder)
                {
                    return NotFound($"Access holder '{holderId}'");
                }

                holder["ioStatus"] = Key("Status")?.ToUpperInvariant();
                return Content(holder.ToJsonString());
            case ("AmanoOneExecuteActionCommandParams", "2"): // UseCredential: a ticket's credential or an access holder's id
                var credential = Key("Credential");
                return Rows("revenueControl.amanoOne", r => Same(r["credential"], credential) || Same(r["accessHolderId"], credential)).FirstOrDefault() is { } used
                    ? Content(used.ToJsonString())
                    : NotFound($"Credential '{credential}'");
            case ("AmanoOneExecuteActionCommandParams", "3" or "4"): // DeviceStateDetail, GetImage (the address of its lane display) of the device named
                var deviceId = Key("DeviceID");
                if (Rows("revenueControl.amanoOneDevices", d => Same(d["deviceID"], deviceId)).FirstOrDefault() is not { } device)
                {
                    return NotFound($"Device '{deviceId}'");
                }

                return Content(action == "3"
                    ? new JsonObject { ["Success"] = true, ["Message"] = $"{Text(device["name"])}: {Text(device["state"])}", ["RequestName"] = "DeviceStateDetail" }.ToJsonString()
                    : $"\"{origin}/api/RevenueControl/AmanoOne/{Text(lot["id"])}/Devices/{Uri.EscapeDataString(deviceId!)}/Display\"");
            case ("IPParkingExecuteActionCommandParams", "1"): // GetParkerInfo: the parker at the lane's terminal
                return Content(Rows("revenueControl.ipParkingParkers", r => Same(r["terminalAddress"], Key("terminalAddress"))).FirstOrDefault()?.ToJsonString());
            case ("IPParkingExecuteActionCommandParams", "3" or "4" or "5"): // AssistedPassage, ActivateTerminal, DeactivateTerminal at a terminal of the lot
                var host = Key("HostAddress") is { Length: > 0 } hostAddress ? hostAddress : Key("terminalAddress");
                if (!store.Table("Lane").Any(l => Long(l["fkLot"]) == Long(lot["id"]) && Same(l["facilityLaneCode"], host)))
                {
                    return NotFound($"Terminal '{host}'");
                }

                var done = action switch { "3" => "Assisted passage granted", "4" => "Terminal activated", _ => "Terminal deactivated" };
                return Content(new JsonObject { ["HostAddress"] = host, ["Message"] = $"{done} at terminal {host}." }.ToJsonString());
            case ("IPParkingExecuteActionCommandParams", "9"): // GetLastMovementsAndPaymentsForTerminal: the events at the lane's terminal, newest first
                var movements = Rows("revenueControl.ipParkingHistory", _ => true).SelectMany(h => h["events"] as JsonArray ?? [])
                    .Where(e => Same(e!["HostAddress"], Key("terminalAddress"))).OrderByDescending(e => Text(e!["Timestamp"]));
                return Content(new JsonObject { ["MovementsAndPayments"] = new JsonArray(movements.Select(e => e!.DeepClone()).ToArray()) }.ToJsonString());
            case ("IPParkingExecuteActionCommandParams", "10" or "11"): // DetailsWithHistory, RecentHistory: the transient whose plate, external or internal number is sent
                string[] numbers = ["licensePlate", "externalNumber", "internalNumber"];
                var text = Key("LicensePlate") ?? Key("ExternalNumber") ?? Key("InternalNumber");
                var transients = Rows("revenueControl.ipParkingHistory", _ => true)
                    .Select(h => (Row: h, SearchType: Array.FindIndex(numbers, n => Same(h[n], text)))).Where(t => t.SearchType >= 0).ToList();
                var events = new JsonArray(transients.SelectMany(t => (t.Row["events"] as JsonArray ?? []).Select(e =>
                {
                    var found = e!.DeepClone();
                    found["SearchType"] = t.SearchType;
                    return found;
                })).ToArray());
                return Content(action == "11"
                    ? events.ToJsonString()
                    : new JsonObject { ["Details"] = transients.FirstOrDefault().Row?["details"]?.DeepClone(), ["Events"] = events }.ToJsonString());
            case ("TibaExecuteActionCommandParams", "0"): // GetMonthliesList
                return Content(List(Rows("revenueControl.tibaMonthlies", _ => true)).ToJsonString());
            case ("TibaExecuteActionCommandParams", "1"): // GetMonthlyDetails
                return Content(List(Rows("revenueControl.tibaMonthlies", m => Same(m["MonthlyID"], Key("MonthlyId")))).ToJsonString());
            case ("FlashParcsExecuteActionCommandParams", "0"): // MonthlyAccountSearch
                return Content(List(Search("revenueControl.flashParcsMonthlies", false, ("ContactName", "ContactName"), ("MobileNumber", "MobileNumber"),
                    ("EmailAddress", "EmailAddress"), ("UnitNumber", "UnitNumber"), ("AccountNumber", "SearchString"), ("TagNumber", "TagNumber"))).ToJsonString());
            case ("FlashParcsExecuteActionCommandParams", "1"): // GetMonthlyAccountDetails
                return Content(List(Rows("revenueControl.flashParcsMonthlies", m => Same(m["MonthlyAccountID"], Key("AccountId")))).ToJsonString());
            case ("ParkingBaseGetTicketsCommandParams", _) or ("ParkingBaseExecuteActionCommandParams", "5"): // GetTickets (MONTHLY or TRANSIENT)
                var type = Key("TicketType");
                return Content(List(Search("parkingBase.tickets", true, ("ticketNumber", "TicketNumber"), ("plate", "LicensePlate"), ("email", "Email"), ("phone", "Phone"),
                        ("name", "Name"), ("ccLast4", "CcLast4"))
                    .Where(t => string.IsNullOrEmpty(type) || (Text(t["monthly"]) == "true") == type.Equals("MONTHLY", StringComparison.OrdinalIgnoreCase))).ToJsonString());
            case ("ParkingBaseExecuteActionCommandParams", "7"): // SendToKiosk: "true" for a ticket of the lot
                var ticketId = Key("TicketId");
                return Rows("parkingBase.tickets", t => Same(t["ticketId"], ticketId)).Count > 0 ? Content("true") : NotFound($"Ticket '{ticketId}'");
            case ("ParkingBaseExecuteActionCommandParams", "6"): // GetMonthlyParkers
                return Content(List(Search("parkingBase.monthlyParkers", true, ("accountNumber", "AccountNumber"), ("plate", "LicensePlate"), ("phone", "Phone"),
                    ("email", "Email"), ("name", "Name"))).ToJsonString());
            case ("ParkingBaseExecuteActionCommandParams", "10"): // GetReservations checked in between the dates
                DateTimeOffset? Date(string name) => DateTimeOffset.TryParse(Key(name), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
                return Content(List(Rows("parkingBase.reservations", r => Within(r["checkinTime"], Date("StartDateTime"), Date("EndDateTime")))).ToJsonString());
            case ("ParkingBaseExecuteActionCommandParams", "11"): // SearchReservations
                return Content(List(Search("parkingBase.reservations", true, ("vehicleInfo.vehicleLicensePlate", "LicencePlate"), ("customerPhone", "PhoneNumber"),
                    ("customerEmail", "Email"), ("reservationId", "ReservationCode"), ("vendorName", "ReservationCompany"))).ToJsonString());
            case ("ResolveParkingExecuteActionCommandParams", "3"): // GateStatus of the gate named, or of the lane's
                var gate = Key("appGateGuid") is { Length: > 0 } g ? g : Text(lane?["facilityLaneCode"]);
                return Rows("revenueControl.gates", r => Same(r["appGateGuid"], gate)).FirstOrDefault() is { } row
                    ? new JsonObject { ["data"] = new JsonObject { ["status"] = Text(row["status"]) } }
                    : NotFound($"Gate '{gate}'");
            default:
                return null;
        }
    }

    private static IResult NoodoeCommand(IxroNorStore store, string id, string command, JsonObject body)
    {
        if (Station(store, id) is null || command is not ("startSession" or "stopSession" or "reset" or "maintenanceMode"))
        {
            return Fail(404, $"Station {id} or command '{command}' not found.");
        }

        var stations = store.Section("noodoe")!.AsObject();
        var station = stations["stations"]!.AsArray().First(s => Text(s!["stationID"]) == id)!;
        var port = station["ports"]!.AsArray().FirstOrDefault(p => Text(p!["portID"]) == Text(body["portId"]));
        if (command is "startSession" or "stopSession" && port is null)
        {
            return Fail(400, $"Port '{Text(body["portId"])}' not found on station {id}.");
        }

        switch (command)
        {
            case "startSession": port!["status"] = "CHARGING"; break;
            case "stopSession": port!["status"] = "AVAILABLE"; break;
            case "maintenanceMode": station["settings"]!["maintenanceMode"] = body["enabled"]?.GetValue<bool>() ?? false; break;
        }

        store.SetSection("noodoe", stations);
        store.Save("noodoeCommands", new JsonObject { ["stationId"] = id, ["command"] = command, ["body"] = body });
        return Reply();
    }

    private static JsonNode? Station(IxroNorStore store, string id) =>
        store.Rows("noodoe.stations").FirstOrDefault(s => Text(s["stationID"]) == id)?.DeepClone();

    private static JsonObject? Conference(IxroNorStore store, Func<JsonObject, bool> match) =>
        store.Rows("voiceBot.conferences").FirstOrDefault(match);

    /// <summary>The agent sends the conference id without its dashes.</summary>
    private static bool SameConference(JsonObject conference, JsonObject body) =>
        Text(conference["conferenceId"])?.Replace("-", string.Empty) == Text(body["conferenceId"])?.Replace("-", string.Empty);

    private static IResult SavedIfFound(IxroNorStore store, string kind, JsonObject body, string section, Func<JsonObject, JsonObject, bool> match)
    {
        if (!store.Rows(section).Any(r => match(r, body)))
        {
            return Reply(false, "No matching record.");
        }

        store.Save(kind, body);
        return Reply();
    }

    /// <summary>Call history: saved incidents as report rows (PascalCase, as the report's JSON), filtered and paged.</summary>
    private static IResult History(IxroNorStore store, JsonObject request)
    {
        var dynamicFields = new List<string>();
        if (Text(request["parameters"]) is { Length: > 0 } parameters && JsonNode.Parse(parameters)?["DynamicFields"] is JsonArray fields)
        {
            dynamicFields.AddRange(fields.Select(f => Text(f?["FieldName"] ?? f?["fieldName"])).OfType<string>());
        }

        var lots = store.Table("Lot");
        var lanes = store.Table("Lane");
        var rows = store.Table("Incident").Select(i =>
        {
            JsonObject? Of(List<JsonObject> table, string key) => table.FirstOrDefault(r => Long(r["id"]) == Long(i[key]));
            var lot = Of(lots, "fkLot");
            var callTime = DateTime.TryParse(Text(i["callTime"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : DateTime.MinValue;
            var row = new JsonObject
            {
                ["Id"] = Long(i["id"]), ["IncidentId"] = Long(i["id"]), ["FkLot"] = Long(i["fkLot"]), ["CallTime"] = callTime, ["CCTime"] = callTime,
                ["LotNumber"] = Text(lot?["lotNumber"]), ["LotName"] = Text(lot?["lotName"]), ["Lane"] = Text(Of(lanes, "fkLane")?["Lane_Number"]),
                ["Agent"] = Text(i["agentName"]), ["SipAddress"] = Text(i["agentSIP"]), ["Vend"] = i["gateVend"]?.GetValue<bool>() ?? false,
                ["Alert"] = i["MgrNotified"]?.GetValue<bool>() ?? false, ["Problem"] = Text(store.Find("Problem", Long(i["fkProblem"]) ?? 0)?["ProblemName"]),
                ["Issue"] = Text(store.Find("Issue", Long(i["fkIssue"]) ?? 0)?["IssueName"]), ["Notes"] = Text(i["notes"]), ["Caller"] = Text(i["caller"]),
                ["CallId"] = Text(i["callId"]), ["SessionId"] = Text(i["sessionId"]), ["CallSource"] = Text(i["callSource"]),
                ["QueueTime"] = Long(i["inQueue"]) ?? 0, ["CallDuration"] = Long(i["duration"]) ?? 0, ["Wrapup"] = Long(i["wrapup"]) ?? 0,
                ["TotalTime"] = Long(i["totalDuration"]) ?? 0, ["DayOfWeek"] = (int)callTime.DayOfWeek, ["IsTransferred"] = i["isTransferred"]?.GetValue<bool>() ?? false
            };
            foreach (var name in dynamicFields)
            {
                var field = (i["fields"] as JsonArray ?? []).FirstOrDefault(f => string.Equals(Text(f?["fieldName"] ?? f?["FieldName"]), name, StringComparison.OrdinalIgnoreCase));
                row[name] = Text(field?["value"] ?? field?["Value"]);
            }

            return row;
        }).ToList();

        var page = Filter(rows, request["filter"] as JsonObject ?? []);
        var report = new JsonObject { ["Data"] = new JsonArray(page.Rows.Select(JsonNode (r) => r).ToArray()), ["Total"] = page.Total };
        return Reply(("data", report.ToJsonString()));
    }

    /// <summary>A CollectionResponse of a table (or given rows), with the request's filter, sort and paging.</summary>
    private static IResult Collection(IxroNorStore store, string table, JsonObject? request = null, List<JsonObject>? rows = null, params (string, JsonNode?)[] extra)
    {
        var page = Filter(rows ?? store.Table(table), request ?? []);
        var reply = new JsonObject
        {
            ["success"] = true,
            ["data"] = new JsonArray(page.Rows.Select(JsonNode (r) => r).ToArray()),
            ["groups"] = new JsonArray(),
            ["total"] = page.Total,
            ["repositoryVersion"] = store.Version(table)
        };
        foreach (var (key, value) in extra)
        {
            reply[key] = value;
        }

        return Results.Json(reply);
    }

    private static (List<JsonObject> Rows, int Total) Filter(List<JsonObject> rows, JsonObject request)
    {
        var filter = request["filter"] as JsonObject;
        var conditions = (filter?["filters"] as JsonArray ?? []).OfType<JsonObject>().ToList();
        var any = string.Equals(Text(filter?["logic"]), "or", StringComparison.OrdinalIgnoreCase);
        var result = rows.Where(r => conditions.Count == 0 || (any ? conditions.Any(f => Matches(r, f)) : conditions.All(f => Matches(r, f)))).ToList();

        if ((request["sort"] as JsonArray)?.FirstOrDefault() is JsonObject sort && Text(sort["field"]) is { } sortField)
        {
            result = result.OrderBy(r => Value(r, sortField), Comparer<string?>.Create(Compare)).ToList();
            if (string.Equals(Text(sort["dir"]), "desc", StringComparison.OrdinalIgnoreCase))
            {
                result.Reverse();
            }
        }

        var skip = (int)(Long(request["skip"]) ?? 0);
        var limit = Long(request["limit"]) is long l && l > 0 ? (int)l : int.MaxValue;
        return (result.Skip(skip).Take(limit).ToList(), result.Count);
    }

    private static bool Matches(JsonObject row, JsonObject condition)
    {
        var field = Text(condition["field"]) ?? string.Empty;
        if (!row.Any(p => p.Key.Equals(field, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        var (actual, expected) = (Value(row, field), Text(condition["value"]));
        var compare = Compare(actual, expected);
        return Text(condition["operator"])?.ToLowerInvariant() switch
        {
            "neq" => compare != 0,
            "gt" => compare > 0,
            "gte" => compare >= 0,
            "lt" => compare < 0,
            "lte" => compare <= 0,
            "contains" => actual?.Contains(expected ?? string.Empty, StringComparison.OrdinalIgnoreCase) == true,
            "startswith" => actual?.StartsWith(expected ?? string.Empty, StringComparison.OrdinalIgnoreCase) == true,
            _ => compare == 0
        };
    }

    private static string? Value(JsonObject row, string field) => Text(row.FirstOrDefault(p => p.Key.Equals(field, StringComparison.OrdinalIgnoreCase)).Value);

    private static int Compare(string? a, string? b)
    {
        if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
        {
            return x.CompareTo(y);
        }

        if (DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d1) && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d2))
        {
            return d1.CompareTo(d2);
        }

        return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
    }

    private static IResult Data(IxroNorStore store, string section, Func<JsonObject, bool> match, int? skip = null, int? limit = null)
    {
        var items = store.Rows(section).Where(match).Skip(skip ?? 0).Take(limit ?? int.MaxValue);
        return Reply(("data", new JsonArray(items.Select(i => i.DeepClone()).ToArray())));
    }

    private static bool Same(JsonNode? value, string? key) => !string.IsNullOrEmpty(key) && string.Equals(Text(value), key, StringComparison.OrdinalIgnoreCase);

    private static bool Has(JsonNode? value, string? wanted) => string.IsNullOrWhiteSpace(wanted) || Text(value)?.Contains(wanted, StringComparison.OrdinalIgnoreCase) == true;

    private static bool Within(JsonNode? value, DateTimeOffset? start, DateTimeOffset? end) =>
        !DateTimeOffset.TryParse(Text(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) || ((start is null || t >= start) && (end is null || t <= end));

    private static JsonObject Body(HttpContext c)
    {
        try
        {
            return c.Items["body"] is string { Length: > 0 } body && JsonNode.Parse(body, IxroNorStore.NodeOptions) is JsonObject o ? o : new JsonObject(IxroNorStore.NodeOptions);
        }
        catch (JsonException)
        {
            return [];
        }
    }

    private static string? Session(HttpContext c) => c.Request.Headers["x-ss-id"].FirstOrDefault();

    private static string Origin(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}";

    internal static string? Text(JsonNode? node) =>
        node is null ? null : node.GetValueKind() == JsonValueKind.String ? JsonSerializer.Deserialize<string>(node.ToJsonString()) : node.ToJsonString();

    internal static long? Long(JsonNode? node) => long.TryParse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;

    private static IResult Reply(params (string Key, JsonNode? Value)[] props) => Reply(true, null, props);

    private static IResult Reply(bool success, string? message, params (string Key, JsonNode? Value)[] props)
    {
        var reply = new JsonObject { ["success"] = success, ["message"] = message };
        foreach (var (key, value) in props)
        {
            reply[key] = value?.Parent is null ? value : value.DeepClone();
        }

        return Results.Json(reply);
    }

    private static IResult Fail(int status, string message) => Results.Json(new JsonObject { ["success"] = false, ["message"] = message }, statusCode: status);
}
