using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Jalvorix.IxroNor.Agent;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Jobs;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using IxroNor.Tests.Agent.RevenueControl;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Xunit;

namespace IxroNor.Tests.Agent.Services;

/// <summary>What runs in the background after login: queue monitoring, the agent statistics job, analytics.</summary>
public class MonitoringTests
{
    [Fact]
    public async Task QueueMonitorPublishesTheWaitingCallsAndRefreshesWhenTheQueueChanges()
    {
        await using var agent = await AgentServices.StartAsync(withCc4All: true);
        await agent.LogInAsync("carol");
        var callService = agent.Get<ICallService>();
        Assert.True(await callService.StartAsync());
        var monitor = (IHostedService)agent.Get<IQueueMonitorService>();

        var first = agent.Events.Next<CallsInQueueUpdateIU, int>();
        await monitor.StartAsync(CancellationToken.None);
        Assert.Equal(0, await first);

        // A call entering the queue (as CC4All reports it) counts, and forces a new reading well before the 10 s period.
        var counted = agent.Events.Next<CallsInQueueChanged, int>();
        var forced = agent.Events.Next<CallsInQueueUpdateIU, int>();
        agent.Events.GetEvent<QueuesCallsChanged>().Publish(new CallSession { SessionId = "q-1", StartDate = DateTime.Now, ConferenceAction = ConferenceStatusAction.Offering });
        Assert.Equal(1, await counted);
        Assert.Equal(0, await forced.WaitAsync(TimeSpan.FromSeconds(5)));
        await monitor.StopAsync(CancellationToken.None);
    }

    [Fact]
    public async Task QueueMonitorWaitsItsPeriodAfterAFailedReading()
    {
        var (callService, calls) = Recorder<ICallService>.Create(m => m == nameof(ICallService.GetWaitingMediaByAgentAsync)
            ? Task.FromException<List<IWaitingCallItem>?>(new HttpRequestException("CC4All is down")) : null);
        IHostedService monitor = new QueueMonitorService(callService, NullLogger<ExternalDependenciesChecker>.Instance, new EventAggregator());

        await monitor.StartAsync(CancellationToken.None);
        await Task.Delay(500);
        await monitor.StopAsync(CancellationToken.None);

        Assert.Single(calls.Calls, c => c.Name == nameof(ICallService.GetWaitingMediaByAgentAsync));
    }

    [Fact]
    public async Task AgentStatisticJobPublishesTheServerStatisticsAgainAfterLogoutAndLogin()
    {
        await using var agent = await AgentServices.StartAsync();
        await agent.LogInAsync("alice");
        var scheduler = agent.Get<ISchedulerService>();

        // As InitializationService and CallCenterService (whose start needs WPF) do at login and logout, in their order:
        // the job is scheduled to run at once, every 300 s.
        var published = agent.Events.Next<UpdateStatisticEvent, AgentStatistic>();
        await scheduler.StartAsync();
        scheduler.ScheduleJob<UpdateAgentStatisticJob>(300);
        var statistic = await published.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(14, statistic.AvgQueue);
        Assert.Equal(61, statistic.LongestQueue);

        await scheduler.DestroyAsync();
        scheduler.UnscheduleJob<UpdateAgentStatisticJob>();
        published = agent.Events.Next<UpdateStatisticEvent, AgentStatistic>();
        await scheduler.StartAsync();
        scheduler.ScheduleJob<UpdateAgentStatisticJob>(300);
        Assert.Equal(14, (await published.WaitAsync(TimeSpan.FromSeconds(10))).AvgQueue);
        await scheduler.DestroyAsync();
        scheduler.UnscheduleJob<UpdateAgentStatisticJob>();
    }

    [Fact]
    public async Task AmplitudeTrackerPostsQueuedEventsInBatches()
    {
        var batches = new ConcurrentQueue<JsonObject>();
        var amplitude = WebApplication.CreateBuilder();
        amplitude.WebHost.UseUrls("http://127.0.0.1:0");
        await using var app = amplitude.Build();
        app.MapPost("/batch", async (HttpContext c) =>
        {
            batches.Enqueue((JsonObject)(await JsonNode.ParseAsync(c.Request.Body))!);
            return Results.Ok();
        });
        await app.StartAsync();

        await using var agent = await AgentServices.StartAsync(settings: new()
        {
            ["Amplitude:Url"] = app.Urls.First().TrimEnd('/') + "/",
            ["Amplitude:ApiKey"] = "test-key",
            ["Amplitude:BatchSize"] = "2",
            ["Amplitude:UploadingIntervalSecs"] = "1",
        });
        var tracker = agent.Get<IAnalyticsTrackerService>();
        tracker.TrackLoggedInEvent("Alice");
        tracker.TrackEvent(AnalyticsEventType.Hold);
        tracker.TrackEvent(AnalyticsEventType.UnHold);

        await SignalRServiceTests.WaitForAsync(() => batches.Sum(b => b["events"]!.AsArray().Count) == 3);
        Assert.All(batches, b => Assert.Equal("test-key", (string?)b["api_key"]));
        Assert.All(batches, b => Assert.InRange(b["events"]!.AsArray().Count, 1, 2));
        var events = batches.SelectMany(b => b["events"]!.AsArray()).ToList();
        Assert.Equal(["Log In", "Hold", "Un Hold"], events.Select(e => (string?)e!["event_type"]));
        Assert.All(events, e => Assert.Equal("Alice", (string?)e!["user_id"]));
    }
}
