using IxroNor.Server;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.TimeHelpers;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Parkchirp;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Mitte;
using Jalvorix.IxroNor.Agent.ViewModel.UserControls;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using IxroNor.Tests.Agent.Client;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Xunit;

namespace IxroNor.Tests.Agent.Incident;

/// <summary>Toasts the panels raise, recorded (the real service shows WPF alerts).</summary>
public sealed class RecordedNotifications : IWpfNotificationsService
{
    public List<string> Messages { get; } = [];
    public void Success(string message) => Messages.Add(message);
    public void SuccessGlobal(string message) => Messages.Add(message);
    public void Info(string message) => Messages.Add(message);
    public void InfoGlobal(string message) => Messages.Add(message);
    public void Warning(string message) => Messages.Add(message);
    public void WarningGlobal(string message) => Messages.Add(message);
    public void Error(string message) => Messages.Add(message);
    public void ErrorGlobal(string message) => Messages.Add(message);
}

/// <summary>
/// The incident window's integration panels through their view-models against the IxroNor stand-in. The panel commands
/// run asynchronously (fire-and-forget, as bound to buttons), so each test waits for the state the command leads to.
/// </summary>
public class PanelTests(IxroNorClientFixture f) : IClassFixture<IxroNorClientFixture>
{
    private readonly EventAggregator _events = new();
    private readonly RecordedNotifications _toasts = new();
    private readonly ITimeProvider _time = new Jalvorix.IxroNor.Agent.Utils.TimeHelpers.TimeProvider();

    internal static async Task Eventually(Func<bool> done, string what)
    {
        for (var i = 0; i < 200 && !done(); i++)
        {
            await Task.Delay(25);
        }

        Assert.True(done(), what);
    }

    private async Task<Lot> Harbor() => (await f.Get<ILocationClient>().GetLotsAsync()).Data!.First(l => l.Id == 1);

    [Fact]
    public async Task Mitte_panel_loads_the_lot_planned_uses_and_sessions()
    {
        var panel = new MitteUserControlViewModel(_events, _time, f.Get<IMitteClient>(), _toasts, await Harbor());

        panel.RefreshCommand.Execute(null);

        await Eventually(() => panel.Sessions.Any(), "sessions loaded");
        Assert.Equal("pu-1", panel.PlannedUses.Single().Id);
        Assert.Single(panel.Sessions);
        Assert.Same(panel.Sessions.First(), panel.Sessions.First());
        Assert.Empty(_toasts.Messages);
    }

    [Fact]
    public async Task Parkchirp_panel_loads_transactions_and_autofills_a_field_from_one()
    {
        var publisher = new AutofillingDataPublisher(_events);
        var panel = new ParkchirpUserControlViewModel(_time, f.Get<IParkchirpClient>(), _toasts, await Harbor(), publisher);
        (string source, object data)? published = null;
        _events.GetEvent<AutofillDataRecievedEvent>().Subscribe(p => published = p);

        panel.RefreshCommand.Execute(null);
        await Eventually(() => panel.Transactions?.Any() == true, "transactions loaded");
        panel.AutofillCommand.Execute(panel.Transactions.First(t => t.LicensePlateNumber == "ABC123"));

        // The incident window maps the published record to its fields through the handler registry.
        Assert.NotNull(published);
        Assert.Contains(panel.Transactions, t => t.LicensePlateNumber == "KIM100");
        var values = new AutofillHandlersRegistry().GetHandler(published.Value.source).GetValues(published.Value.data);
        var plate = (await f.Get<IRulesClient>().GetFieldsAsync()).Data!.First(x => x.FieldName == "LicensePlate");
        var control = new StringFieldControlViewModel(plate);
        Assert.True(control.TrySetValue(values["ParkChirp.LicensePlateNumber"], out _, isAutofill: true));
        Assert.Equal("ABC123", control.Value);
    }

    [Fact]
    public async Task Noodoe_panel_loads_the_selected_station_with_its_tariff()
    {
        var noodoe = f.Get<INoodoeClient>();
        var site = (await noodoe.GetLocationNoodoeSiteAsync("site-1"))!.Site!;
        var panel = new NoodoeUserControlViewModel(_events, _time, noodoe, site);

        _events.GetEvent<SelectedStationChangedEvent>().Publish(site.Stations!.First());

        await Eventually(() => panel.CurrentStation.Station != null, "station loaded");
        Assert.Equal("SN-0001", panel.CurrentStation.Station!.SerialNumber);
        Assert.NotNull(panel.CurrentStation.Tariff);
        Assert.Equal("Harbor EV", panel.LocationInfo.Site.Name);
    }

    [Fact]
    public async Task PowerAutomate_search_is_sent_and_its_result_parsed_into_key_values()
    {
        var integration = (await f.Get<IRulesClient>().GetPowerAutomateIntegrationsAsync()).Data!.Single();
        var search = new PowerAutomateSearchFieldControlViewModel(_events, integration, NullLogger.Instance) { SearchText = "ABC123" };
        PowerAutomateSearchRequest? sent = null;
        _events.GetEvent<PowerAutomateSearchRequestEvent>().Subscribe(r => sent = r);

        search.SearchCommand.Execute(null);

        // The incident window's handler (which cannot load here: WPF fields) sends the request and publishes the result.
        Assert.True(search.IsSearching);
        var result = await f.Get<IRulesClient>().SearchPowerAutomateAsync(sent!);
        _events.GetEvent<PowerAutomateSearchCompletedEvent>().Publish(result!);
        Assert.False(search.IsSearching);
        Assert.Contains(new KeyValuePair<string, string>("holder", "Sam Parker"), search.ResultKeyValues);
        Assert.DoesNotContain(search.ResultKeyValues, kv => kv.Value == "Lee Driver");
    }

    [Fact]
    public async Task A_required_field_is_refused_empty_and_accepts_an_autofilled_value()
    {
        var field = (await f.Get<IRulesClient>().GetFieldsAsync()).Data!.First(x => x.FieldName == "TicketNumber");
        var control = new StringFieldControlViewModel(field);

        Assert.False(control.IsValid());
        Assert.Equal("Field is required", control.ErrorMessage);
        Assert.True(control.TrySetValue("T-2002", out _, isAutofill: true));
        Assert.True(control.IsValid());
        Assert.True(control.IsAutofilled);
        Assert.Equal("T-2002", field.Value);
    }

    [Fact]
    public void EV_charger_panel_commands_are_published_for_the_station()
    {
        var panel = new IssuePanelEVChargerUserControlViewModel(_events, NullLogger<IssuePanelEVChargerUserControlViewModel>.Instance, _toasts);
        var seen = new List<string>();
        _events.GetEvent<SoftResetEvent>().Subscribe(() => seen.Add("reset"));
        _events.GetEvent<SetMaintenanceModeEvent>().Subscribe(on => seen.Add($"maintenance {on}"));

        panel.CmdReset.Execute(null);
        panel.CmdMaintenanceMode.Execute(true);

        Assert.Equal(["reset", "maintenance True"], seen);
    }

    [Fact]
    public void Voice_bot_transcript_lists_the_call_segments_and_filters_them()
    {
        var transcript = new VoiceBotTranscriptUserControlViewModel();
        transcript.Load(new VoiceBotCallInfo
        {
            Started = DateTimeOffset.Now,
            CallSegments = [new CallSegment { Text = "How can I help?", IsBot = true }, new CallSegment { Text = "The gate is stuck", Offset = 4 }]
        });

        Assert.Equal(2, transcript.MessageList.Count);
        Assert.True(transcript.MessageList[0].IsFirst);
        transcript.SearchString = "GATE";
        Assert.Equal("The gate is stuck", Assert.Single(transcript.MessageList).Message);
        transcript.SearchString = "";
        Assert.Equal(2, transcript.MessageList.Count);
    }
}
