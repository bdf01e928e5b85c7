using CC4All.Server;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Softphone.StatusManagement;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Events;
using Jalvorix.IxroNor.Common.Models;
using Xunit;

namespace IxroNor.Tests.Agent.Services;

/// <summary>
/// The call-centre connection as InitializationService makes it after login: DynamicCallService asks the IxroNor
/// server for the call-centre settings and picks the call service by their type, then authenticates and initializes.
/// </summary>
public class CallServiceTests
{
    /// <summary>An Azure AD id token as the Agent's login hands it to CC4All (only its shape and "tid" are read).</summary>
    private static readonly string AzureToken = string.Join('.', B64("{\"alg\":\"none\"}"), B64("{\"tid\":\"t-1\",\"name\":\"Agent One\"}"), "");

    private static async Task<(AgentServices, ICallService)> ConnectExtendedAsync()
    {
        var agent = await AgentServices.StartAsync(withCc4All: true);
        await agent.LogInAsync("carol");
        var callService = agent.Get<ICallService>();

        Assert.True(await callService.StartAsync());
        Assert.True(await callService.AuthenticateAsync(AzureToken, "azure-user"));
        await callService.InitializeAsync();
        await SignalRServiceTests.WaitForAsync(() => agent.Centre.JoinedRooms.ContainsKey("v2." + ContactCentre.UserId));
        return (agent, callService);
    }

    [Fact]
    public async Task PicksTheCallServiceOfTheCallCentreAndAuthenticates()
    {
        var (agent, callService) = await ConnectExtendedAsync();
        await using var _ = agent;

        Assert.Equal(CCType.Cc4All_Extended.ToString(), callService.CallServiceType);
        Assert.Equal(CCType.Cc4All_Extended, agent.Get<IApplicationInfoProvider>().CallCenterType);
        Assert.Equal(ContactCentre.Sip, agent.Get<IApplicationInfoProvider>().AgentSip);
        Assert.Equal("Available", agent.Centre.Availability);
    }

    [Fact]
    public async Task ExtendedServiceHoldsResumesAndHangsUpThroughCc4All()
    {
        var (agent, callService) = await ConnectExtendedAsync();
        await using var _ = agent;
        var started = agent.Events.Next<CallStartedEvent, Call>();
        var call = await agent.Centre.RingAsync("Lane 2 intercom", "+15550123");
        Assert.Equal(call.Id, (await started).ConversationKey);

        var held = agent.Events.Next<CallHolded, ICallInfo>();
        Assert.True(await callService.HoldCallAsync());
        await held;
        Assert.True(call.OnHold);

        var resumed = agent.Events.Next<CallResumed, ICallInfo>();
        Assert.True(await callService.ResumeCallAsync());
        await resumed;
        Assert.False(call.OnHold);

        var ended = agent.Events.Next<CallEndedEvent, Call>();
        Assert.Equal(HangUpResult.Success, await callService.HangupAsync());
        Assert.Equal(call.Id, (await ended).ConversationKey);
        Assert.Null(agent.Centre.CurrentCall);
    }

    [Fact]
    public async Task ExtendedContactsAreListedAndAnOutboundCallIsPlaced()
    {
        var (agent, callService) = await ConnectExtendedAsync();
        await using var _ = agent;
        var contacts = agent.Events.Next<ContactsLoaded, ContactData>();

        Assert.True(await callService.GetAllContactsAsync("night"));
        Assert.Equal("Supervisor Night", Assert.Single((await contacts).ResultList).DisplayName);

        // The dial pad calls out on the agent's first endpoint; the agent's own call is accepted as no caller's.
        var accepted = agent.Events.Next<CallAccepted, ICallInfo>();
        Assert.True(await callService.MakeOutboundCallAsync("+15550199"));
        Assert.Equal("+15550199", agent.Centre.CurrentCall!.CallerNumber);
        Assert.True(agent.Centre.CurrentCall.IsOutbound);
        var caller = await agent.Centre.RingAsync("Lane 2 intercom", "+15550123");
        Assert.Equal(caller.Id, (await accepted).CallId);
    }

    [Fact]
    public async Task SipCallServiceTurnsTheSoftphoneCallEventsIntoCallStartAndEnd()
    {
        await using var agent = await AgentServices.StartAsync();
        await agent.LogInAsync("bob");
        var callService = agent.Get<ICallService>();
        Assert.True(await callService.StartAsync());
        Assert.True(callService.IsIxroNorSIP());

        var started = agent.Events.Next<CallStartedEvent, Call>();
        var info = new CallInfo { SessionId = "s-1", CallId = "c-1", CallerUri = "sip:+15550101001@127.0.0.1", CallCenterType = CCType.Softphone, MessageDate = DateTime.UtcNow };
        agent.Events.GetEvent<CallQueued>().Publish(info);
        agent.Events.GetEvent<CallAccepted>().Publish(info);
        var call = await started;
        Assert.Equal("c-1", call.ConversationKey);
        Assert.Same(call, callService.CurrentCall);

        // Another call that rings and goes while the agent talks leaves the current call as it is.
        var other = new CallInfo { SessionId = "s-2", CallId = "c-2", CallerUri = "sip:+15550101002@127.0.0.1", CallCenterType = CCType.Softphone, MessageDate = DateTime.UtcNow };
        agent.Events.GetEvent<CallQueued>().Publish(other);
        agent.Events.GetEvent<CallTerminated>().Publish(other);
        Assert.Same(call, callService.CurrentCall);
        Assert.False(call.IsCallTerminated);

        var ended = agent.Events.Next<CallEndedEvent, Call>();
        agent.Events.GetEvent<CallTerminated>().Publish(info);
        Assert.True((await ended).IsCallTerminated);
        Assert.Null(callService.CurrentCall);
    }

    [Fact]
    public async Task SipHangUpReachesTheSoftphoneAndDtmfTheLanesVoicePlatform()
    {
        await using var agent = await AgentServices.StartAsync();
        await agent.LogInAsync("bob");
        var callService = agent.Get<ICallService>();
        Assert.True(await callService.StartAsync());
        var hangup = new TaskCompletionSource();
        agent.Events.GetEvent<HangupCallEvent>().Subscribe(() => hangup.TrySetResult());

        callService.SetCurrentLotLane(new Lot { Id = 1 }, new Lane { Id = 11 });
        await callService.SendDtmfAsync("9");
        Assert.NotNull(agent.Server.LastRequest("/api/VoicePlatform/Location/1/Lane/11/OngoingCallDtmf"));

        Assert.Equal(HangUpResult.Success, await callService.HangupAsync());
        await hangup.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task SipPresenceChangesTheCallCentreLiteAgentStatus()
    {
        await using var agent = await AgentServices.StartAsync();
        await agent.LogInAsync("bob");
        Assert.True(await agent.Get<ICallService>().StartAsync());
        await agent.Get<ISoftphoneAgentStatusManager>().Activate();
        Assert.Equal(CCLQueueStatus.LoggedIn, QueueStatus(agent));
        Assert.Equal(CCLAgentStatus.Available, AgentStatus(agent));

        agent.Events.GetEvent<ChangePresenceEvent>().Publish(AgentPresence.SetPresence(Presence.Busy, "On a call"));

        await SignalRServiceTests.WaitForAsync(() => AgentStatus(agent) == CCLAgentStatus.Busy);
        await agent.Get<ISoftphoneAgentStatusManager>().Deactivate();
        Assert.Equal(CCLQueueStatus.LoggedOut, QueueStatus(agent));
    }

    private static CCLQueueStatus QueueStatus(AgentServices agent) =>
        (CCLQueueStatus)(int)agent.Server.LastRequest("CallCenter/Lite/SetQueueStatus")!.Json!["queueStatus"]!;

    private static CCLAgentStatus AgentStatus(AgentServices agent) =>
        (CCLAgentStatus)(int)agent.Server.LastRequest("CallCenter/Lite/SetAgentStatus")!.Json!["agentStatus"]!;

    private static string B64(string s) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
