using CC4All.Server;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.Common.Events;
using Jalvorix.IxroNor.Common.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace IxroNor.Tests.CC4All;

/// <summary>
/// The CC4All "Extended" service (REST + SignalR) through AddCc4All, with V1 and V2 settings, against the stand-in
/// contact centre: each test signs in as the Agent does (start, authenticate, initialize) and then does one job.
/// </summary>
public class ExtendedServiceTests
{
    private static async Task<(Cc4AllHarness, ICc4AllExtendedService)> SignInAsync(string version)
    {
        var harness = await Cc4AllHarness.StartAsync(version);
        var service = harness.Provider.GetRequiredService<ICc4AllExtendedService>();
        Assert.True(await service.StartAsync(Cc4AllHarness.DeploymentKey));

        var login = await service.AuthenticateAsync(Cc4AllHarness.AzureToken);
        Assert.NotNull(login);
        Assert.Equal(harness.Centre.Token, login.Jwt);

        await service.InitializeAsync(login.Jwt, login.UserId, login.Sip.ToLower());
        await harness.JoinedAsync(version == "V1" ? ContactCentre.UserId : "v2." + ContactCentre.UserId);
        return (harness, service);
    }

    private static async Task<(AgentCall, ICallInfo)> TakeCallAsync(Cc4AllHarness harness)
    {
        var accepted = harness.Events.Next<CallAccepted, ICallInfo>();
        var call = await harness.Centre.RingAsync("Lane 2 intercom", "+15550123");
        return (call, await accepted);
    }

    [Theory]
    [InlineData("V1")]
    [InlineData("V2")]
    public async Task SignsInChangesAndReadsPresence(string version)
    {
        var (harness, service) = await SignInAsync(version);
        await using var _ = harness;
        var pushed = harness.Events.Next<PresenceChanged, PresenceData>(p => p.Availability == "Busy");

        Assert.True(await service.ChangePresenceAsync(Presence.Busy, "In call with lane 2"));

        Assert.Equal("Busy", (await pushed).Availability);
        Assert.Equal("Busy", (await service.GetCurrentPresenceAsync()).Availability);
        Assert.Equal("In call with lane 2", harness.Centre.Note);
    }

    [Fact]
    public async Task RefusedSignInGivesNoLogin()
    {
        await using var harness = await Cc4AllHarness.StartAsync("V2");
        var service = harness.Provider.GetRequiredService<ICc4AllExtendedService>();
        await service.StartAsync(Cc4AllHarness.DeploymentKey);

        Assert.Null(await service.AuthenticateAsync("not-a-token"));
    }

    [Theory]
    [InlineData("V1", CCType.Agent)]
    [InlineData("V2", CCType.OMNICHANNEL)]
    public async Task TakesHoldsAndResumesACall(string version, CCType callCenterType)
    {
        var (harness, service) = await SignInAsync(version);
        await using var _ = harness;
        var (call, accepted) = await TakeCallAsync(harness);
        Assert.Equal(call.Id, accepted.CallId);
        Assert.Equal(callCenterType, accepted.CallCenterType);

        var held = harness.Events.Next<CallHolded, ICallInfo>();
        Assert.True(await service.HoldCallAsync(call.Id, call.QueueId));
        await held;
        Assert.True(call.OnHold);

        var resumed = harness.Events.Next<CallResumed, ICallInfo>();
        Assert.True(await service.ResumeCallAsync(call.Id, call.QueueId));
        await resumed;
        Assert.False(call.OnHold);
    }

    [Theory]
    [InlineData("V1")]
    [InlineData("V2")]
    public async Task TransfersACallCold(string version)
    {
        var (harness, service) = await SignInAsync(version);
        await using var _ = harness;
        var (call, _) = await TakeCallAsync(harness);
        var terminated = harness.Events.Next<CallTerminated, ICallInfo>();

        Assert.True(await service.ColdTransferAsync(call.Id, call.Id, call.QueueId, "agent2@cc4all.local"));

        Assert.Equal(call.Id, (await terminated).CallId);
        Assert.Equal("agent2@cc4all.local", call.TransferredTo);
        Assert.Null(harness.Centre.CurrentCall);
    }

    [Theory]
    [InlineData("V1")]
    [InlineData("V2")]
    public async Task TransfersACallWarm(string version)
    {
        var (harness, service) = await SignInAsync(version);
        await using var _ = harness;
        var (call, _) = await TakeCallAsync(harness);

        // Finalizing before a transfer was started is refused.
        Assert.False(await service.WarmTransferFinalizeAsync(call.Id, call.Id, call.QueueId, "agent2@cc4all.local"));

        // The agent consults the target and the caller in turn, then cancels and starts again.
        Assert.True(await service.WarmTransferStartAsync(call.Id, call.Id, call.QueueId, "agent2@cc4all.local"));
        Assert.True(await service.SwitchToCallerDuringWarmTransferAsync(call.Id, call.Id, call.QueueId, "agent2@cc4all.local"));
        Assert.True(await service.SwitchToAgentDuringWarmTransferAsync(call.Id, call.Id, call.QueueId, "agent2@cc4all.local"));
        Assert.True(await service.WarmTransferCancelAsync(call.Id, call.Id, call.QueueId, "agent2@cc4all.local"));
        Assert.Null(call.WarmTransferTarget);

        Assert.True(await service.WarmTransferStartAsync(call.Id, call.Id, call.QueueId, "agent2@cc4all.local"));
        var terminated = harness.Events.Next<CallTerminated, ICallInfo>();
        Assert.True(await service.WarmTransferFinalizeAsync(call.Id, call.Id, call.QueueId, "agent2@cc4all.local"));

        await terminated;
        Assert.Equal("agent2@cc4all.local", call.TransferredTo);
    }

    [Theory]
    [InlineData("V1")]
    [InlineData("V2")]
    public async Task SendsDtmfHangsUpAndReadsCallHistory(string version)
    {
        var (harness, service) = await SignInAsync(version);
        await using var _ = harness;
        var (call, _) = await TakeCallAsync(harness);

        await service.SendDtmfAsync(call.Id, "12#");
        Assert.Equal(["1", "2", "#"], call.Tones);

        Assert.Equal(HangUpResult.CurrentCallIsDifferent, await service.HangupAsync(call.QueueId, call.Id, Guid.NewGuid().ToString()));
        var terminated = harness.Events.Next<CallTerminated, ICallInfo>();
        Assert.Equal(HangUpResult.Success, await service.HangupAsync(call.QueueId, call.Id, call.Id));
        await terminated;
        Assert.Equal(HangUpResult.CurrentCallNotFound, await service.HangupAsync(call.QueueId, call.Id, call.Id));

        var history = await service.GetCallHistoryAsync(1, 10);
        Assert.Equal(1, history.TotalCount);
        Assert.Equal(call.Id, Assert.Single(history.Calls).SessionId);
    }
}
