using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using AutoMapper;
using IxroNor.Server;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;
using Serilog.Events;
using Xunit;

namespace IxroNor.Tests.Agent.Services;

/// <summary>The agent hub connection as AppStateService starts it after login, against the stand-in hub.</summary>
public class SignalRServiceTests
{
    private static async Task<AgentServices> ConnectAsync()
    {
        var agent = await AgentServices.StartAsync();
        await agent.LogInAsync("alice");
        await agent.Get<ISignalRService>().StartAsync();
        return agent;
    }

    [Fact]
    public async Task DatabaseChangeUpdatesTheCachedCollection()
    {
        await using var agent = await ConnectAsync();
        var regions = new ObservableCollection<Region>();
        var client = agent.Get<ICallCenterClient>();
        var updated = new TaskCompletionSource<long>(TaskCreationOptions.RunContinuationsAsynchronously);

        // As RegionService fetches regions.
        using var updater = await SignalrCollectionUpdater<Region>.CreateAsync(agent.Get<ISignalRService>(), agent.Get<IRulesClient>(),
            agent.Get<IApplicationInfoProvider>(), agent.Get<IMapper>(), regions,
            loadFunc: async () =>
            {
                var response = await client.GetRegionsAsync();
                return (response.Data?.ToList() ?? new List<Region>(), response.RepositoryVersion);
            },
            invalidateCollectionAction: version => { updated.TrySetResult(version); return Task.CompletedTask; });
        Assert.Equal(agent.Server.Store.Table("Region").Count, regions.Count);
        await WaitForAsync(() => agent.Server.HubCalls.Any(c => c.Method == "DatabaseChangesSubscribeEvent"));
        updated = new TaskCompletionSource<long>(TaskCreationOptions.RunContinuationsAsynchronously);

        var region = agent.Server.Store.Table("Region").First(r => IxroNorStore.Id(r) == 2);
        region["name"] = "East Coast and Islands";
        var version = await agent.Server.ChangeEntityAsync("Region", EntityChange.Updated, region);

        Assert.Equal(version, await updated.Task.WaitAsync(TimeSpan.FromSeconds(15)));
        Assert.Equal("East Coast and Islands", regions.Single(r => r.Id == 2).Name);
    }

    [Fact]
    public async Task LogLevelChangeMovesTheLevelSwitch()
    {
        await using var agent = await ConnectAsync();
        var before = AppLogLevelConfiguration.LevelSwitch.MinimumLevel;
        try
        {
            await agent.Server.PushAsync("LogLevelChangedEvent", new { logLevel = 2 });

            await WaitForAsync(() => AppLogLevelConfiguration.LevelSwitch.MinimumLevel == LogEventLevel.Debug);
        }
        finally
        {
            AppLogLevelConfiguration.LevelSwitch.MinimumLevel = before;
        }
    }

    [Fact]
    public async Task VoiceBotCallerIsFoundAndGetsTheDtmf()
    {
        await using var agent = await ConnectAsync();
        const string conference = "3f2c9a4e55554e4e8e8e000000000005";
        agent.Server.Store.SetSection("voiceBot", JsonNode.Parse(
            $"{{\"conferences\":[{{\"callerId\":\"+15550101001\",\"conferenceId\":\"{conference}\",\"accountId\":\"vb-account-1\"}}]}}"));
        var callerAdded = JsonSerializer.Serialize(new { BotType = "parking", AccountId = "vb-account-1", CallerId = "+15550101001", CallerParticipantId = 7 });
        var dialogInfo = JsonSerializer.Serialize(new { Duration = 12.5, Segments = new[] { new { Text = "How can I help?", IsBot = true } } });

        // The bot's transcript can come before the caller.
        await agent.Server.PushAsync("VoiceBotStreamEvent", new
        {
            id = "e-0", conferenceId = "3f2c9a4e-5555-4e4e-8e8e-000000000005", eventType = "DialogInfoReportedEvent", eventJson = dialogInfo
        });
        await agent.Server.PushAsync("VoiceBotStreamEvent", new
        {
            id = "e-1", conferenceId = "3f2c9a4e-5555-4e4e-8e8e-000000000005", eventType = "CallerAddedEvent", eventJson = callerAdded
        });

        var voiceBot = agent.Get<IVoiceBotService>();
        VoiceBotCallInfo? info = null;
        await WaitForAsync(async () => (info = await voiceBot.GetVoiceBotCallInfo("+15550101001")) != null);
        Assert.True(voiceBot.IsConferenceCall);
        Assert.Equal("How can I help?", info!.CallSegments!.Single().Text);
        Assert.True(await voiceBot.SendDtmfAsync("5"));
        var dtmf = agent.Server.LastRequest("VoiceBotCall/SendDtmf")!.Json!;
        Assert.Equal(conference, (string?)dtmf["conferenceId"]);
        Assert.Equal("7", (string?)dtmf["participantId"]);
        Assert.Equal("5", (string?)dtmf["dtmf"]);
        Assert.Null(await voiceBot.GetVoiceBotCallInfo("+15550109999"));
    }

    [Fact]
    public async Task CustomerConfigLoadsAtStartAndFollowsTheHub()
    {
        await using var agent = await ConnectAsync();
        var config = agent.Get<ICustomerConfigProvider>();

        await config.StartAsync();
        Assert.True(config.Config.EVChargersEnabled && config.Config.AxxonEnabled);

        await agent.Server.PushAsync("CustomerConfigChangedEvent", new { config = new { evChargersEnabled = false, axxonEnabled = true } });
        await WaitForAsync(() => !config.Config.EVChargersEnabled);
        Assert.True(config.Config.AxxonEnabled);
    }

    [Fact]
    public async Task WebRtcConfigLoadsAndSignallingIsRelayedBetweenHubAndVideo()
    {
        await using var agent = await ConnectAsync();
        var webRtc = agent.Get<IWebRtcConfigProvider>();
        await webRtc.StartAsync();
        Assert.Equal("turn-user", webRtc.Config.TurnServer!.Username);
        Assert.Equal(VideoStreamDirection.OneWay, (VideoStreamDirection)webRtc.Config.VideoStreamDirection);

        // Video's requests become hub calls; the hub's pushes become video's events.
        agent.Events.GetEvent<RequestRegisterWebRtcParticipantEvent>().Publish(new RequestRegisterWebRtcParticipantPayload { ParticipantId = "session-1" });
        agent.Events.GetEvent<RequestSendAnswerEvent>().Publish(new RequestSendAnswerPayload { CallId = "rtc-9", Sdp = "v=0" });
        var incoming = agent.Events.Next<IncomingCallEvent, IncomingCallPayload>();
        await agent.Server.PushAsync("IncomingCall", new { callId = "rtc-9", callerId = "lane-3" });

        Assert.Equal("lane-3", (await incoming).CallerId);
        await WaitForAsync(() => agent.Server.HubCalls.Any(c => c.Method == "SendAnswer"));
        Assert.Equal("session-1", (string?)agent.Server.HubCalls.Single(c => c.Method == "RegisterParticipant").Args[0]);
        Assert.Equal(["rtc-9", "v=0"], agent.Server.HubCalls.Single(c => c.Method == "SendAnswer").Args.Select(a => (string?)a));
    }

    internal static Task WaitForAsync(Func<bool> condition) => WaitForAsync(() => Task.FromResult(condition()));

    internal static async Task WaitForAsync(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 150; i++)
        {
            if (await condition())
            {
                return;
            }

            await Task.Delay(100);
        }

        Assert.Fail("the condition was never met");
    }
}
