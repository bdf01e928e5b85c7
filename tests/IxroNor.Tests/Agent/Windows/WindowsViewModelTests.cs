using System.Collections.ObjectModel;
using System.Text.Json.Nodes;
using IxroNor.Server;
using IxroNor.Tests.Agent.Client;
using IxroNor.Tests.Agent.Services;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Microsoft.Extensions.DependencyInjection;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.DataAccess.Implementation;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.ViewModel;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;
using Jalvorix.IxroNor.Common.Models;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Xunit;

namespace IxroNor.Tests.Agent.Windows;

using RevenueControl = Jalvorix.IxroNor.Agent.Model.RevenueControl;

/// <summary>
/// The windows' and dialogs' view-models against the IxroNor stand-in server, on the paths that touch no WPF type
/// (commands whose parameter is a window, and view-models holding images or WPF values, cannot run here).
/// </summary>
public class WindowsViewModelTests(IxroNorClientFixture f) : IClassFixture<IxroNorClientFixture>
{
    private static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(50);
        }

        Assert.True(condition());
    }

    [Fact]
    public async Task Locations_search_and_lane_selection_publish_the_calls_location()
    {
        await using var agent = await AgentServices.StartAsync();
        var (vm, locations) = await LocationsAsync(agent);
        ResolvedLocationEventArgs? published = null;
        agent.Events.GetEvent<LocationCallEvent>().Subscribe(args => published = args);
        var call = new Call { SessionId = "s-1", CallerUri = "+15550100" };

        vm.Load(locations.Lots, locations.Lanes, call);
        vm.SearchCommand.Execute("airport");
        vm.SelectedLot = Assert.Single(vm.FilteredLots);
        var lane = vm.SelectedLotLanes.First();
        vm.LaneSelectedCommand.Execute(lane);

        Assert.Equal("Airport Long Term", vm.SelectedLot.Name);
        Assert.All(vm.SelectedLotLanes, l => Assert.Equal(vm.SelectedLot.Id, l.LotId));
        Assert.Same(vm.SelectedLot, published!.Lot);
        Assert.Same(lane, published.Lane);
        Assert.Same(call, published.Call);
        Assert.False(vm.IsReCallButtonVisible);
    }

    /// <summary>
    /// The locations view-model as Program registers it, over the lots, lanes and revenue controls the data providers
    /// hold once started (their start hands its updates to the WPF dispatcher, so they are filled here from the server).
    /// </summary>
    private static async Task<(LocationsWindowViewModel, ILocationDataProvider)> LocationsAsync(AgentServices agent)
    {
        await agent.LogInAsync("alice");
        var client = agent.Get<IxroNorClient>();
        var locations = ActivatorUtilities.CreateInstance<LocationDataProvider>(agent.Provider, (ILocationClient)client);
        locations.Lots.AddRange((await client.GetLotsAsync()).Data!);
        locations.Lanes.AddRange((await client.GetLanesAsync()).Data!);
        agent.Get<ICallCenterService>().RevenueControls.AddRange((await client.GetRevenueControlsAsync()).Data!);
        var vm = ActivatorUtilities.CreateInstance<LocationsWindowViewModel>(agent.Provider, (IRevenueControlClient)client, (ILocationDataProvider)locations);
        return (vm, locations);
    }

    [Fact]
    public void Server_url_dialog_normalises_the_url()
    {
        var vm = new SetupIxroNorUrlViewModel();
        var closed = new List<Uri?>();
        vm.Close = closed.Add;

        vm.ServiceUrl = "ixronor.example.com/api";
        vm.Ok.Execute(null);
        vm.ServiceUrl = "localhost:5080";
        vm.Ok.Execute(null);
        vm.ServiceUrl = "localhost";
        vm.Ok.Execute(null);
        vm.ServiceUrl = "http://bad host";
        vm.Ok.Execute(null);
        vm.CloseCommand.Execute(null);

        Assert.Equal(["https://ixronor.example.com/api", "http://localhost:5080/", "http://localhost/", null], closed.Select(u => u?.ToString()));
        Assert.True(vm.IsError);
        Assert.Equal("Wrong url format", vm.ErrorMessage);
    }

    [Fact]
    public async Task Login_resets_a_password_through_the_client_and_switches_mode()
    {
        await using var agent = await AgentServices.StartAsync();
        var client = agent.Get<IIxroNorClient>();
        var events = agent.Events;
        // ApplicationInfoProvider itself (not the start-up answer): after a logout it asks the server for the call-centre type.
        var appInfo = new ApplicationInfoProvider(client, agent.Get<IxroNorRegistryHelper>(), null!);
        var vm = ActivatorUtilities.CreateInstance<LoginUserControlViewModel>(agent.Provider, appInfo);

        vm.ShowResetPasswordCommand.Execute(null);
        vm.ResetPasswordCommand.Execute(null);
        Assert.Equal("Please enter your username.", vm.ErrorMessage);

        vm.Username = "bob";
        vm.ResetPasswordCommand.Execute(null);
        await Until(() => vm.IsResetSuccess);
        Assert.True(vm.IsResetPasswordMode);
        Assert.Equal("bob", agent.Server.LastRequest("RequestPasswordReset")!.Json!["username"]?.GetValue<string>());

        vm.SwitchAuthModeCommand.Execute(null);
        Assert.Equal(AppAuthMode.IxroNor, vm.AuthMode);
        Assert.Equal("IxroNor Authorization", vm.AuthTitle);

        // After a logout the call-centre type is read again: an IxroNor call centre keeps IxroNor sign-in.
        events.GetEvent<LogoutCompletedEvent>().Publish();
        await Until(() => vm.IsIxroNorAuthAvailable && vm.Username == "");
        Assert.True(vm.IsIxroNorAuth);
    }

    [Fact]
    public void Sms_dialog_refuses_an_empty_message_and_a_bad_phone_number()
    {
        var vm = new SmsDialogViewModel(f.Get<ISmsClient>(), new NotificationsFake(), new EventAggregator());
        Assert.True(vm.HasErrors);

        vm.PhoneNumber = "555-01";
        vm.Message = "";
        Assert.Equal("Message cannot be empty.,Please enter a valid phone number.", vm.Error);

        vm.PhoneNumber = "(619) 555-0100";
        vm.Message = "Your receipt is on its way.";
        Assert.False(vm.HasErrors);
    }

    [Fact]
    public void Accepted_call_popup_shows_the_call_and_its_end()
    {
        var events = new EventAggregator();
        var call = new Call { SessionId = "s-2", CallerUri = "+15550101", Started = DateTime.UtcNow };
        var resolved = new ResolvedLocationEventArgs { Lot = new Lot { Name = "Harbor Garage" }, Lane = new Lane { Type = "Exit" } };
        // As WindowFactory.CreateAndShowAcceptedCallWindow builds it (the window itself cannot open here).
        var vm = new AcceptedCallWindowViewModel(new LocationIncidentWindowStateProvider(), new NotificationsFake(), events,
            NullLogger<AcceptedCallWindowViewModel>.Instance, resolved, call);

        vm.Load();
        Assert.Equal(("+15550101", "Harbor Garage", "Exit", true, "Ongoing"), (vm.CallText, vm.LocationText, vm.LaneText, vm.LaneVisible, vm.CallStatus));

        events.GetEvent<CallEndedEvent>().Publish(new Call { SessionId = "other" });
        Assert.Equal("Ongoing", vm.CallStatus);
        events.GetEvent<CallEndedEvent>().Publish(new Call { SessionId = "s-2" });
        Assert.Equal("Ended", vm.CallStatus);
    }

    [Fact]
    public void Anonymous_call_without_a_live_call_sets_the_agent_unavailable()
    {
        var events = new EventAggregator();
        var presences = new List<PresenceEventArgs>();
        events.GetEvent<ChangePresenceEvent>().Subscribe(presences.Add);
        var vm = new AnonymousCallWindowViewModel(events, new Jalvorix.IxroNor.Agent.Utils.TimeHelpers.TimeProvider());

        vm.Load(new Call());
        vm.Load();

        Assert.Equal(Jalvorix.IxroNor.Agent.Utils.Enums.Presence.UnAvailableOther, Assert.Single(presences).Presence);
    }

    [Fact]
    public void History_pager_moves_through_the_report_and_asks_for_each_page()
    {
        var asked = new List<int>();
        CallHistoryPagedCollectionView view = null!;
        view = new CallHistoryPagedCollectionView(() => asked.Add(view.PageIndex));
        view.SetItems(Enumerable.Range(1, 25).Cast<object>().ToList(), 60);

        view.MoveToNextPage();
        view.MoveToLastPage();
        view.PageSize = 10;
        view.PageChanging += (_, e) => e.Cancel = true;

        Assert.False(view.MoveToNextPage());
        Assert.Equal([1, 2, 0], asked);
        Assert.Equal((60, 25), (view.TotalItemCount, view.Cast<object>().Count()));
    }

    [Fact]
    public async Task History_columns_chosen_are_kept_and_come_back_first_in_their_order()
    {
        // The layout file lives in the user's local data folder: here a temporary one.
        var dataHome = Directory.CreateTempSubdirectory("ixronor-data-").FullName;
        var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        try
        {
            var fields = (await f.Get<IRulesClient>().GetFieldsAsync()).Data!.ToList();
            CallHistoryGridSettingsService Settings() => new(NullLogger<CallHistoryGridSettingsService>.Instance, new NotificationsFake());
            var columns = Settings().GetAllFields(fields);
            Assert.Equal(Settings().GetDefaults().Select(c => c.Path), columns.Where(c => c.IsSelected).Select(c => c.Path));
            var plate = columns.Single(c => c.Path == "LicensePlate");
            var lot = columns.Single(c => c.Path == "LotName");
            plate.IsSelected = lot.IsSelected = true;

            Settings().SaveCurrentSettingsToFile([plate, lot, columns.First(c => !c.IsSelected)]);

            var again = Settings().GetAllFields(fields);
            Assert.Equal(["LicensePlate", "LotName"], again.TakeWhile(c => c.IsSelected).Select(c => c.Path));
            Assert.Equal(columns.Count, again.Count);
            Assert.Equal(columns.Count, Settings().GetAllFields([.. fields, new Field { FieldName = "NoDisplayName" }]).Count);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            Directory.Delete(dataHome, true);
        }
    }

    [Fact]
    public async Task Locations_recall_of_an_amano_one_lane_reaches_the_server()
    {
        await using var agent = await AgentServices.StartAsync();
        await agent.Server.ChangeEntityAsync("Lot", EntityChange.Created, new JsonObject
        {
            ["id"] = 50, ["lotName"] = "Pier Lot", ["lotNumber"] = "5001", ["isActive"] = true, ["isDeleted"] = false,
            ["fkRevenueControlManufacturer"] = 6, ["revenueControlEnabled"] = true
        });
        await agent.Server.ChangeEntityAsync("Lane", EntityChange.Created, new JsonObject
        {
            ["id"] = 501, ["isActive"] = true, ["Lane_Number"] = 1, ["Lane_Type"] = "Exit", ["fkLot"] = 50, ["facilityLaneCode"] = "A1-EXIT"
        });
        var (vm, locations) = await LocationsAsync(agent);
        vm.Load(locations.Lots, locations.Lanes);

        vm.SearchCommand.Execute("5001");
        vm.SelectedLot = Assert.Single(vm.FilteredLots);
        Assert.True(vm.IsReCallButtonVisible);
        vm.ReCallCommand.Execute(Assert.Single(vm.SelectedLotLanes));

        await Until(() => agent.Server.LastRequest("/RevenueControl/ExecuteAction") != null && !vm.IsExecuting);
        var request = (JsonObject)agent.Server.LastRequest("/RevenueControl/ExecuteAction")!.Json!;
        Assert.Equal((50, 501), (request["lotId"]!.GetValue<long>(), request["laneId"]!.GetValue<long>()));
        Assert.Equal("A1-EXIT", request["commandParams"]!["deviceID"]!.GetValue<string>());
        Assert.Contains(request["commandParams"]!["command"]!.ToJsonString(), new[] { "\"ReCall\"", ((int)AmanoOneCommand.ReCall).ToString() });
    }
}
