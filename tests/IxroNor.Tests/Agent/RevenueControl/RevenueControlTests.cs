using System.Reflection;
using System.Text.Json.Nodes;
using IxroNor.Server;
using IxroNor.Tests.Agent.Client;
using Jalvorix.IxroNor.Agent;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ResolveParking;
using IxroNor.Tests.Agent.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace IxroNor.Tests.Agent.RevenueControl;

/// <summary>A stand-in for a service interface: records calls, answers defaults.</summary>
public class Recorder<T> : DispatchProxy where T : class
{
    public List<(string Name, object?[] Args)> Calls { get; } = [];

    public Func<string, object?>? Answer { get; set; }

    public static (T Service, Recorder<T> Calls) Create(Func<string, object?>? answer = null)
    {
        var proxy = DispatchProxy.Create<T, Recorder<T>>();
        var recorder = (Recorder<T>)(object)proxy;
        recorder.Answer = answer;
        return (proxy, recorder);
    }

    public IEnumerable<string> Texts(string method) => Calls.Where(c => c.Name == method).Select(c => (string)c.Args[0]!);

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        lock (Calls)
        {
            Calls.Add((method!.Name, args ?? []));
        }

        var type = method.ReturnType;
        return Answer?.Invoke(method.Name)
            ?? (type == typeof(Task) ? Task.CompletedTask
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>)
                ? typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GenericTypeArguments[0]).Invoke(null, [null])
            : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
    }
}

/// <summary>
/// The revenue-control menu as the incident window builds it: the lot's manufacturer from the call-centre catalogue,
/// <see cref="RevenueControlFactory.CreateViewModel"/>, then the vendor's vend-gate action through IxroNorClient to the stand-in.
/// </summary>
public class RevenueControlTests(IxroNorClientFixture f) : IClassFixture<IxroNorClientFixture>
{
    private readonly (IWpfNotificationsService Service, Recorder<IWpfNotificationsService> Calls) _notes = Recorder<IWpfNotificationsService>.Create();
    private readonly (IAnalyticsTrackerService Service, Recorder<IAnalyticsTrackerService> Calls) _analytics = Recorder<IAnalyticsTrackerService>.Create();

    private RevenueControlFactory Factory()
    {
        var auth = Recorder<IAuthenticationService>.Create(m => m == "get_AuthInfo" ? new AuthInfo { DisplayName = "Agent Dana" } : null).Service;
        return new(_analytics.Service, _notes.Service, Recorder<ICallService>.Create().Service, f.Get<ILocationClient>(),
            NullLogger<RevenueControlFactory>.Instance, Recorder<IAutofillingDataPublisher>.Create().Service,
            Recorder<ICallCenterTimeOffsetProvider>.Create().Service, new IPParkingCommandService(f.Get<IRevenueControlClient>(), auth), auth);
    }

    /// <summary>The back office gives the lot the vendor; the agent reads lot, lane and manufacturer and opens the menu.</summary>
    private async Task<BaseRevenueControlViewModel> OpenAsync(string vendor, long lotId, long laneId, string? clientSettings = null)
    {
        var manufacturer = (await f.Get<ICallCenterClient>().GetRevenueControlsAsync()).Data!.Single(m => m.Name == vendor);
        var row = f.Server.Store.Find("Lot", lotId)!;
        row["fkRevenueControlManufacturer"] = manufacturer.Id;
        row["revenueClientSettings"] = clientSettings ?? row["revenueClientSettings"]?.DeepClone();
        await f.Server.ChangeEntityAsync("Lot", EntityChange.Updated, row);

        var location = f.Get<ILocationClient>();
        var lot = (await location.GetLotsAsync()).Data!.Single(l => l.Id == lotId);
        var lane = (await location.GetLanesAsync()).Data!.Single(l => l.Id == laneId);
        Assert.Equal(manufacturer.Id, lot.RevenueControlManufacturerId);
        var settings = new RevenueControlSettings { LotId = lot.Id, LaneId = lane.Id, CallId = "call-7" };
        return (BaseRevenueControlViewModel)Factory().CreateViewModel(manufacturer, f.Get<IRevenueControlClient>(), settings, lot, lane, -5);
    }

    /// <summary>Vends the gate as the incident window does and returns what the server received.</summary>
    private async Task<JsonObject> VendAsync(BaseRevenueControlViewModel vm, string route = "/api/RevenueControl/OpenGate")
    {
        Assert.True(vm.UseRevenueControlToOpenGate());
        Assert.True(await vm.VendGateAsync());
        var body = (JsonObject)f.Server.LastRequest(route)!.Json!;
        Assert.Equal("call-7", body["callId"]!.GetValue<string>());
        Assert.Contains("rc_vend_gate", _analytics.Calls.Calls.Select(c => ((Dictionary<string, object>)c.Args[1]!)["RCActionType"]));
        return body;
    }

    private static string? Param(JsonObject body, string name) => body["commandParams"]?[name]?.ToString();

    /// <summary>The parameters' type as the agent names it for the back-end.</summary>
    private static string? Type(JsonObject body) => Param(body, "__type")?.Replace("grm.service.model.RevenueControl.", "").Replace(", GRM.Service.Model", "");

    [Fact]
    public async Task Tiba_vends_with_a_plain_open_gate_and_offers_every_action()
    {
        var vm = await OpenAsync("Tiba", 1, 11);

        var body = await VendAsync(vm);

        Assert.Equal(1, body["lotId"]!.GetValue<long>());
        Assert.Equal(11, body["laneId"]!.GetValue<long>());
        Assert.Null(body["commandParams"]);
        Assert.Equal("Vend Gate executed successfully.", _notes.Calls.Texts("Success").Single());
        Assert.True(vm.IsSetPriceEnabled && vm.IsValidateTicketEnabled && vm.IsMonthlyPassEnabled && vm.IsSwallowTicketEnabled);
    }

    [Fact]
    public async Task FlashParcs_vends_with_its_reason()
    {
        var vm = await OpenAsync("FlashParcs", 1, 11);

        var body = await VendAsync(vm);

        Assert.Equal("FlashParcsOpenGateCommandParams", Type(body));
        Assert.Equal("Vend gate from IxroNor", Param(body, "reason"));
        Assert.True(vm.IsShowTicketInfoEnabled);
        Assert.False(vm.IsSetPriceEnabled);
    }

    [Fact]
    public async Task Zeag_vends_and_offers_ticket_handling()
    {
        var vm = await OpenAsync("Zeag", 1, 12);

        var body = await VendAsync(vm);

        Assert.Equal(12, body["laneId"]!.GetValue<long>());
        Assert.True(vm.IsEjectTicketEnabled && vm.IsSwallowTicketEnabled && vm.IsCloseGateEnabled);
    }

    [Fact]
    public async Task Amano_McGann_vends_with_the_base_actions()
    {
        var vm = await OpenAsync("Amano McGann", 1, 11);

        Assert.Null(Type(await VendAsync(vm)));
        Assert.True(vm.IsSetPriceEnabled);
        Assert.False(vm.IsShowTicketInfoEnabled);
    }

    [Fact]
    public async Task Datapark_loads_its_lane_from_the_service_url_and_vends()
    {
        var vm = await OpenAsync("Datapark", 1, 11, """{"ServiceUrl":"http://127.0.0.1:9/datapark","UseRevenueControlToOpenGate":true}""");

        await VendAsync(vm);

        var lane = f.Server.LastRequest("/api/RevenueControl/DataparkLane")!;
        Assert.Contains("laneId=1", lane.Query);
        Assert.Contains("serviceUrl=http%3a%2f%2f127.0.0.1%3a9%2fdatapark", lane.Query);
        Assert.True(vm.IsExecuteActionEnabled);
    }

    [Fact]
    public async Task AmanoOne_vends_the_lane_device_and_loads_its_actions()
    {
        var vm = await OpenAsync("Amano One", 1, 12);

        var body = await VendAsync(vm);

        Assert.Equal("AmanoOneOpenGateCommandParams", Type(body));
        Assert.Equal("2", Param(body, "deviceID"));
        Assert.NotNull(f.Server.LastRequest("/api/RevenueControl/AmanoOne/Actions"));
    }

    [Fact]
    public async Task IPParking_reads_the_parker_at_the_terminal_then_vends_for_them()
    {
        var vm = await OpenAsync("IPParking", 3, 31, """{"FacilityLaneCode":"5","UseRevenueControlToOpenGate":true}""");

        var body = await VendAsync(vm);

        var lookup = (JsonObject)f.Server.LastRequest("/api/RevenueControl/ShowTicketInfo")!.Json!;
        Assert.Equal("IPParkingExecuteActionCommandParams", Type(lookup));
        Assert.Equal("1", Param(lookup, "command")); // GetParkerInfo
        Assert.Equal("IPParkingOpenGateCommandParams", Type(body));
        Assert.Equal("5", Param(body, "terminalAddress"));
        Assert.Equal("5001", Param(body, "identification"));
        Assert.Equal("Agent Dana", Param(body, "userName"));
        Assert.NotNull(f.Server.LastRequest("/api/RevenueControl/IPParking/Actions"));
    }

    [Fact]
    public async Task Flowbird_vends_with_the_base_open_gate()
    {
        var vm = await OpenAsync("Flowbird", 1, 11);

        Assert.Null(Type(await VendAsync(vm)));
        Assert.True(vm.IsSetPriceEnabled && vm.IsSetLostTicketEnabled);
    }

    [Fact]
    public async Task ParkingBase_vends_its_lane_and_loads_its_actions()
    {
        var vm = await OpenAsync("Parking Base", 2, 21);

        var body = await VendAsync(vm);

        Assert.Equal("ParkingBaseVendCommandParams", Type(body));
        Assert.NotNull(f.Server.LastRequest("/api/RevenueControl/ParkingBase/Actions"));
        Assert.True(vm.IsMonthlyPassEnabled);
    }

    [Fact]
    public async Task ResolveParking_vends_through_an_execute_action_on_the_gate_guid()
    {
        var vm = await OpenAsync("Resolve Parking", 1, 11);

        var body = await VendAsync(vm, "/api/RevenueControl/ExecuteAction");

        Assert.Equal("ResolveParkingExecuteActionCommandParams", Type(body));
        Assert.Equal("1", Param(body, "appGateGuid"));
        Assert.NotNull(f.Server.LastRequest("/api/RevenueControl/ResolveParking/Actions"));

        // The gate-status action asks on opening, for the lane's gate as the vend does.
        var lane = (await f.Get<ILocationClient>().GetLanesAsync()).Data!.Single(l => l.Id == 111);
        var status = new ResolveParkingSimpleActionViewModel(f.Get<IRevenueControlClient>(), new RevenueControlSettings { LotId = 11, LaneId = 111, CallId = "call-7" },
            new RevenueAnalyticsTracker("Resolve Parking", _analytics.Service, Recorder<ICallService>.Create().Service), _notes.Service,
            new ResolveParkingSpecificAction { Command = ResolveParkingCommand.GateStatus }, lane, NullLogger.Instance);
        await SignalRServiceTests.WaitForAsync(() => status.GateStatus != null);
        Assert.Equal("Closed", status.GateStatus);
        Assert.Equal("1", Param((JsonObject)f.Server.LastRequest("/api/RevenueControl/ExecuteAction")!.Json!, "appGateGuid"));
    }

    [Fact]
    public async Task A_refused_vend_shows_the_server_message_and_fails()
    {
        var vm = await OpenAsync("Zeag", 1, 11);
        var row = f.Server.Store.Find("Lot", 1)!;
        row["revenueControlEnabled"] = false;
        await f.Server.ChangeEntityAsync("Lot", EntityChange.Updated, row);
        try
        {
            Assert.False(await vm.VendGateAsync());
        }
        finally
        {
            row["revenueControlEnabled"] = true;
            await f.Server.ChangeEntityAsync("Lot", EntityChange.Updated, row);
        }

        Assert.StartsWith("Vend Gate failed", _notes.Calls.Texts("Error").Single());
        Assert.Empty(_notes.Calls.Texts("Success"));
    }
}
