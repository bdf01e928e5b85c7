using System.Diagnostics;
using Jalvorix.IxroNor.Agent.Utils.Enums;
using Jalvorix.IxroNor.CC4All;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Events;
using Jalvorix.IxroNor.Common.Models;
using IxroNor.Tests.Agent.Services;
using Jalvorix.IxroNor.Agent;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace IxroNor.Tests.CC4All;

/// <summary>
/// The classic CC4All service (Socket.IO, Engine.IO v3) through AddCc4All, against the socket.io 2.x stand-in
/// (stubs/CC4All.Server/socketio, run with node; .ci/run installs its package).
/// </summary>
public sealed class ClassicServiceTests : IAsyncLifetime
{
    private Process _node = null!;
    private Cc4AllHarness _harness = null!;
    private Cc4AllService _service = null!;
    private string _socketUrl = null!;

    public async Task InitializeAsync()
    {
        var dir = AppContext.BaseDirectory;
        while (dir != null && !File.Exists(Path.Combine(dir, "stubs", "CC4All.Server", "socketio", "server.js")))
        {
            dir = Path.GetDirectoryName(dir);
        }

        Assert.True(dir != null, "stubs/CC4All.Server/socketio/server.js not found");
        var script = Path.Combine(dir, "stubs", "CC4All.Server", "socketio");
        Assert.True(Directory.Exists(Path.Combine(script, "node_modules", "socket.io")), "run `npm install` in " + script + " (.ci/run does)");

        _node = Process.Start(new ProcessStartInfo("node", "server.js 0")
        {
            WorkingDirectory = script,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false
        })!;
        var line = await _node.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(20));
        Assert.StartsWith("listening ", line);

        _socketUrl = "http://127.0.0.1:" + line!["listening ".Length..];
        _harness = Cc4AllHarness.ForSocket(_socketUrl);
        _service = _harness.Provider.GetRequiredService<Cc4AllService>();
        Assert.True(await _service.StartAsync(Cc4AllHarness.DeploymentKey));

        // StartAsync can return before the socket is connected, and requests sent before then are dropped; the
        // Agent signs in later, once its call-centre settings are loaded.
        for (var i = 0; i < 100 && !_service.IsConnected; i++)
        {
            await Task.Delay(50);
        }

        Assert.True(_service.IsConnected);
    }

    public async Task DisposeAsync()
    {
        await _service.DestroyAsync();
        await _harness.DisposeAsync();
        _node.Kill(true);
        _node.Dispose();
    }

    private async Task<LoginData> SignInAsync()
    {
        var authenticated = _harness.Events.Next<AgentCallCenterAuthenticated, LoginData>();
        await _service.AuthenticateAsync(Cc4AllHarness.AzureToken, "azure-user-1");
        return await authenticated;
    }

    private async Task<ICallInfo> TakeCallAsync()
    {
        var accepted = _harness.Events.Next<CallAccepted, ICallInfo>();
        await _node.StandardInput.WriteLineAsync("ring +15550123");
        await _node.StandardInput.FlushAsync();
        return await accepted;
    }

    [Fact]
    public async Task SignsInChangesAndReadsPresence()
    {
        Assert.Equal("agent1@cc4all.local", (await SignInAsync()).Sip.ToLower());

        var changed = _harness.Events.Next<PresenceChanged, PresenceData>();
        await _service.ChangePresence(Presence.Busy, "In call with lane 2");
        Assert.Equal("Busy", (await changed).Availability);

        var loaded = _harness.Events.Next<CurrentPresenceLoaded, IPresenceData>();
        await _service.GetCurrentPresenceAsync();
        Assert.Equal("Busy", (await loaded).Availability);
    }

    [Fact]
    public async Task RefusedSignInIsReported()
    {
        var failed = _harness.Events.Next<AgentCallCenterAuthenticationFailed, string>();
        await _service.AuthenticateAsync("", "azure-user-1");
        Assert.Equal("Token is empty", await failed);

        // Signed out, a hang-up finds no call instead of waiting for an answer that is never asked for.
        Assert.Equal(HangUpResult.NotFound, await Task.Run(() => _service.CloseCall("conv-0", "s-0")).WaitAsync(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public async Task TakesHoldsAndHangsUpACall()
    {
        await SignInAsync();
        var call = await TakeCallAsync();
        Assert.Equal(CCType.CC4All, call.CallCenterType);
        var conversationKey = ((CallSession)call.OriginalSource).ConversationKey;

        var held = _harness.Events.Next<CallHolded, ICallInfo>();
        await _service.HoldCallAsync(conversationKey, call.SessionId);
        await held;

        var terminated = _harness.Events.Next<CallTerminated, ICallInfo>();
        Assert.Equal(HangUpResult.Success, await _service.CloseCall(conversationKey, call.SessionId));
        await terminated;
        Assert.Equal(HangUpResult.CurrentCallNotFound, await _service.CloseCall(conversationKey, call.SessionId));
    }

    [Fact]
    public async Task TransfersACallCold()
    {
        await SignInAsync();
        var call = await TakeCallAsync();
        var conversationKey = ((CallSession)call.OriginalSource).ConversationKey;
        var result = _harness.Events.Next<ColdTransferInitiateResult, (string token, bool isValid)>();
        var terminated = _harness.Events.Next<CallTerminated, ICallInfo>();

        await _service.ColdTransfer(conversationKey, call.SessionId, "agent2@cc4all.local");

        Assert.Equal((conversationKey, true), await result);
        await terminated;
    }

    [Fact]
    public async Task AgentOfAClassicCallCentreConnectsSignsInAndTakesACall()
    {
        // Alice's call centre is of the classic type: the Agent's call service picks Cc4AllCallService.
        await using var agent = await AgentServices.StartAsync(settings: new() { ["CC4All:SocketUrl"] = _socketUrl });
        await agent.LogInAsync("alice");
        var callService = agent.Get<ICallService>();
        Assert.True(await callService.StartAsync());
        Assert.Equal("cc4all", callService.CallServiceType);
        await SignalRServiceTests.WaitForAsync(() => agent.Get<Cc4AllService>().IsConnected);

        Assert.True(await callService.AuthenticateAsync(Cc4AllHarness.AzureToken, "azure-user-1"));
        var available = agent.Events.Next<PresenceChanged, PresenceData>();
        await callService.InitializeAsync();
        Assert.Equal("Available", (await available).Availability);

        var started = agent.Events.Next<CallStartedEvent, Call>();
        await _node.StandardInput.WriteLineAsync("ring +15550123");
        await _node.StandardInput.FlushAsync();
        Assert.Equal("+15550123", (await started).CallerUri);
        Assert.Equal(HangUpResult.Success, await callService.HangupAsync());
    }
}
