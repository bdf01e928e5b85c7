using System.Globalization;
using System.Text.Json.Nodes;
using IxroNor.Server;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.LaneVideoSettings;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Common.Models;
using Microsoft.Extensions.DependencyInjection;
using IxroNor.Tests.Agent.Services;
using Xunit;

namespace IxroNor.Tests.Agent.Client;

/// <summary>The IxroNor stand-in server on 127.0.0.1 and the client registered as the Agent's Program registers it.</summary>
public sealed class IxroNorClientFixture : IAsyncLifetime
{
    public IxroNorServer Server { get; private set; } = null!;

    public ServiceProvider Services { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Server = await IxroNorServer.StartAsync();
        Services = NewServices();
    }

    /// <summary>The services of Program.RegisterServices (a new client, signed out).</summary>
    public ServiceProvider NewServices()
    {
        var services = AgentServices.ProgramServices(new() { ["Serilog:MinimumLevel:Default"] = "Warning" });
        var provider = services.BuildServiceProvider();
        provider.GetRequiredService<IIxroNorClient>().SetServiceUrl(Server.BaseUri);
        return provider;
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public JsonObject Body(string pathEnd) => (JsonObject)Server.LastRequest(pathEnd)!.Json!;

    public async Task DisposeAsync()
    {
        await Services.DisposeAsync();
        await Server.DisposeAsync();
    }
}

public class IxroNorClientTests(IxroNorClientFixture f) : IClassFixture<IxroNorClientFixture>
{
    [Fact]
    public async Task Health_and_call_centre_type()
    {
        var client = f.Get<IIxroNorClient>();

        Assert.True(await client.IsServiceRunning());
        Assert.Equal(CCType.IxroNor, (await client.GetTestConnectionResponse())!.CallCenterType);
        var request = f.Server.LastRequest("/api/IsServiceRunning")!;
        Assert.Equal("WpfDesktopAgent", request.Headers["X-IxroNor-Client"]);
    }

    [Fact]
    public async Task Login_by_credentials_signs_the_next_calls_and_a_refused_login_fails()
    {
        await using var services = f.NewServices();
        var client = services.GetRequiredService<IIxroNorClient>();

        var refused = await client.AuthorizeByCredentialsAsync("alice", "wrong");
        Assert.False(refused.Success);
        Assert.Equal("Invalid username or password.", refused.ErrorMessage);

        var login = await client.AuthorizeByCredentialsAsync("bob", "bob-pass");
        Assert.True(login.Success);
        Assert.Equal(102, login.Value!.UserId);
        Assert.False(string.IsNullOrEmpty(login.Value.SessionId));

        // The sign-in token goes with the next calls: the call centre is the signed-in user's.
        var settings = await services.GetRequiredService<ICallCenterClient>().GetCallCenterSettings();
        Assert.Equal(login.Value.SessionId, f.Server.LastRequest("/api/CallCenter/Settings")!.Headers["x-ss-id"]);
        Assert.Equal(CCType.IxroNor_IPT, settings.Type);
        Assert.Equal("agent102", (await services.GetRequiredService<ICallCenterLiteClient>().GetCallCenterLiteSipData()).Data!.UserName);

        Assert.True((await client.ResumeSessionAsync(login.Value.SessionId)).Success);
        await client.IxroNorByCredentialsLogout();
        Assert.False((await client.ResumeSessionAsync(login.Value.SessionId)).Success);
        Assert.True(await client.RequestIxroNorSipPasswordResetAsync("bob"));
    }

    [Fact]
    public async Task Lots_and_lanes_are_the_active_ones_with_their_details()
    {
        var client = f.Get<ILocationClient>();

        var lots = await client.GetLotsAsync();
        var lanes = await client.GetLanesAsync();

        Assert.Equal(["Harbor Garage", "Airport Long Term", "Civic Center", "Market Street", "Pier Lot", "Union Station", "Riverside", "Stadium", "Old Town",
            "Medical Center"], lots.Data!.Select(l => l.Name));
        Assert.Equal([11L, 12L, 21L, 31L, 51L, 61L, 71L, 81L, 82L, 91L, 101L, 111L], lanes.Data!.Select(l => l.Id));
        var rtsp = Assert.IsType<LaneVideoSettingsRtsp>(lanes.Data!.First().VideoSettings[0]);
        Assert.Equal("rtsp://127.0.0.1:8554/lane11", rtsp.RtspAddress);
        Assert.Equal("IsActive", f.Body("/api/Lot/Lanes/List")["filter"]!["filters"]![0]!["field"]!.GetValue<string>());
        Assert.Equal("Site map", (await client.GetLocationIFramesAsync(1)).IFrameTabs!.Single().Title);
        Assert.Single((await client.GetLocationIFramesAsync()).Data!);
        Assert.Equal("Dana Manager", (await client.GetLocationContactsAsync(1)).LocationContacts!.Single().Name);
        Assert.Equal(2, (await client.GetLocationRatesAsync(1)).LocationRates!.Count());
    }

    [Fact]
    public async Task Rules_fields_problems_and_the_call_centre_catalogue()
    {
        var rules = f.Get<IRulesClient>();
        var centre = f.Get<ICallCenterClient>();

        Assert.Equal(3, (await rules.GetRuleSetAsync()).Data!.Count());
        Assert.Equal(["TicketNumber", "LicensePlate", "AmountPaid", "cNotes", "cSupport", "cAudioVideoQuality"],
            (await rules.GetFieldsAsync()).Data!.Select(x => x.FieldName).Distinct());
        Assert.Equal([1L, 2L], (await rules.GetLotProblemsAsync(1, 1)).Data!.Select(p => p.Id));
        Assert.Equal("Harbor: vend with *91.", (await rules.GetLotIssuesAsync(1)).Data!.Single().RuleDescription);
        Assert.Equal(3, (await rules.GetIssuesAsync()).Data!.Count());
        Assert.True(await rules.GetRepositoryVersion("Lot") >= 0);
        Assert.Equal(10, (await centre.GetRevenueControlsAsync()).Data!.Count());
        Assert.Equal(3, (await centre.GetCallCentersAsync()).Data!.Count());
        Assert.Single((await centre.GetMonitoringSettingsAsync()).Data!);
        Assert.Equal(3, (await centre.GetCallCenterRegionsHierarchyAsync([1])).RegionsHierarchyList!.Count());
        Assert.Equal(14, (await centre.GetAgentStatisticAsync()).AvgQueue);
        Assert.Equal(2, (await centre.GetNotificationsAsync()).Data!.Count());
        Assert.Equal(3, (await centre.GetTicketStatusesAsync()).Data!.Count());
        Assert.True(await centre.SaveTicketAsync(new Ticket { Title = "Gate arm broken", Description = "Lane 2", StatusId = 1, LocationId = 1 }));
        Assert.Equal("Gate arm broken", f.Server.Store.Table("Ticket").Single()["title"]!.GetValue<string>());
    }

    [Fact]
    public async Task Incident_save_notes_receipt_and_history()
    {
        var client = f.Get<IIncidentClient>();
        var request = new SaveIncidentRequest
        {
            LotId = 1, LaneId = 11, ProblemId = 1, IssueId = 1, AgentName = "alice", Caller = "+15550101001", CallId = "call-t1",
            CallDuration = 60, WrapupDuration = 10, SessionIdTime = DateTime.Now.AddMinutes(-5), HangupTime = DateTime.Now,
            Fields = [new Field { FieldName = "GateCode", FieldType = "string", Value = "G-77" }]
        };

        var saved = await client.SaveIncident(request);
        var id = saved.Data!.Incident!.Id;
        Assert.True(saved.Data.Success);
        Assert.True(id > 0);

        var (ok, _) = await client.UpdateNotes("Gate vended.", null, "alice", id, true);
        Assert.True(ok);
        Assert.True(await client.SaveReceiptAsync(new Receipt { CustomerName = "Sam Parker", CashCreditAmount = "12.50" }));
        Assert.Equal("12.50", f.Body("/api/Incident/SendReceipt")["receipt"]!["cashCreditAmount"]!.GetValue<string>());

        // History rows get a run-time type with the dynamic fields asked for; the time filter is the same in any culture.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
        var history = await client.GetHistory(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), 1, request.Fields, [], []);
        CultureInfo.CurrentCulture = culture;
        Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d$", f.Body("/api/Reports/Generate")["filter"]!["filter"]!["filters"]![0]!["value"]!.GetValue<string>());
        var row = Assert.Single(history!.History);
        Assert.Equal(1, history.Total);
        Assert.Equal("Gate vended.", row.GetType().GetProperty("Notes")!.GetValue(row));
        Assert.Equal("G-77", row.GetType().GetProperty("GateCode")!.GetValue(row));
    }

    [Fact]
    public async Task Video_upload_is_multipart()
    {
        var file = Path.Combine(Path.GetTempPath(), $"incident-{Guid.NewGuid():N}.mp4");
        await File.WriteAllBytesAsync(file, new byte[2048]);
        try
        {
            var (ok, status) = await f.Get<IIncidentClient>().UploadVideoRecord(1, "alice@example.test", file);

            Assert.True(ok, $"{status}: {f.Server.LastRequest("/api/VideoRecord")!.ContentType}");
            var video = f.Server.Store.Saved("videos").Last();
            Assert.Equal(Path.GetFileName(file), video["fileName"]!.GetValue<string>());
            Assert.Equal(2048, video["length"]!.GetValue<long>());
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public async Task ParkingBase_lookups_and_commands()
    {
        var client = f.Get<IParkingBaseIntegrationClient>();

        Assert.Equal("PB-1001", (await client.SearchParkingBaseReservationsAsync(2, "ABC", null, null, null, null)).Data!.Single().ReservationId);
        Assert.Equal(2, (await client.GetParkingBaseReservationsAsync(2, null, null)).Data!.Count());
        Assert.Equal("KIM100", (await client.GetParkingBaseMonthlyParkersAsync(2, "", "", "M-100", "")).Data!.Single().Plate);

        // A monthly parker's parks come as ticket objects or as JSON strings of tickets: both are read.
        var seeded = f.Server.Store.Section("parkingBase")!.AsObject();
        seeded["monthlyParkers"]![0]!["parks"] = new JsonArray("{\"ticketNumber\":\"PBT-9\"}", new JsonObject { ["ticketNumber"] = "PBT-10" });
        f.Server.Store.SetSection("parkingBase", seeded);
        var parks = (await client.GetParkingBaseMonthlyParkersAsync(2, "", "", "M-100", "")).Data!.Single().Parks;
        Assert.Equal(["PBT-9", "PBT-10"], parks.Select(p => p!.TicketNumber));
        var ticket = (await client.GetParkingBaseTicketsAsync(2, "ABC123", "", "", "", "")).Data!.Single();
        Assert.Equal(24m, ticket.BalanceDue);
        Assert.Null(ticket.Exit);

        Assert.True(await client.ResetReservationStatusAsync(2, "PB-1001", "perm-1", "veh-1"));
        Assert.True(await client.ResetMonthlyParkerPassBackAsync(2, "acc-1", "KIM100", "perm-1"));
        Assert.False(await client.ResetMonthlyParkerPassBackAsync(2, "no-such-account", "KIM100", "perm-1"));
    }

    [Fact]
    public async Task Ocra_and_Inex_lookups()
    {
        var (start, end) = (DateTime.Today, DateTime.Today.AddDays(1));

        Assert.Equal("ABC123", (await f.Get<IOcraClient>().GetOcraReservationsAsync("77", start, end)).Reservations!.Single().LicensePlate);

        var inex = f.Get<IInexClient>();
        Assert.Equal("ABC123", (await inex.GetInexEventsAsync(1, 11, null, null, "ABC", 10)).Data!.Single().PlateRead);
        Assert.Equal(2, (await inex.GetInexLastEventsAsync(1, null)).Data!.Count());
    }

    [Fact]
    public async Task Noodoe_station_lookups_and_commands()
    {
        var client = f.Get<INoodoeClient>();

        Assert.Equal("Harbor EV", (await client.GetLocationNoodoeSiteAsync("site-1"))!.Site!.Name);
        Assert.Single((await client.GetNoodoeStationChargeSessionsAsync("st-1", null, null))!.Data!);
        Assert.Equal("driver@example.test", (await client.GetNoodoeChargeSessionAsync("cs-1"))!.ChargeSession!.Driver!.Email);

        Assert.True((await client.StartChargingNoodoeStationAsync("st-1", "p-1")).Value);
        Assert.False((await client.StartChargingNoodoeStationAsync("st-1", "no-port")).Value);
        Assert.True((await client.SetMaintenanceModeNoodoeStationAsync("st-1", true)).Value);
        Assert.True((await client.GetNoodoeStationAsync("st-1"))!.Station!.Settings!.MaintenanceMode);
        Assert.True((await client.ResetNoodoeStationAsync("st-1")).Value);
    }

    [Fact]
    public async Task Sms_is_sent()
    {
        Assert.True(await f.Get<ISmsClient>().SendSmsAsync("+15550000001", "Your receipt is on its way.", 1));
        Assert.Equal("Your receipt is on its way.", f.Server.Store.Saved("sms").Last()["message"]!.GetValue<string>());
    }
}
