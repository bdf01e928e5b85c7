using System.Diagnostics;
using CommandLine;
using Jalvorix.IxroNor.Agent;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.Softphone;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.ProcessHelpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace IxroNor.Tests.Agent.Services;

/// <summary>The program start: the command line, the watchdog's decision to start the Agent, the service graph.</summary>
public class StartTests
{
    [Theory]
    [InlineData(new string[0], false)]
    [InlineData(new[] { "--service" }, true)]
    [InlineData(new[] { "-s" }, true)]
    [InlineData(new[] { "--squirrel-firstrun" }, true)]
    public void CommandLinePicksDesktopOrWatchdogMode(string[] args, bool watchdog)
    {
        // As Program.Main decides before Bootstrap.Start: the Run key starts "<exe> --service", Squirrel "--squirrel-firstrun".
        var options = Parser.Default.ParseArguments<StartupOptions>(args).Value;

        Assert.Equal(watchdog, options.FirstRun || options.StartAsService);
    }

    [Fact]
    public async Task WatchDogStartsTheAgentOnlyWhenTeamsRuns()
    {
        var agentExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Jalvorix.IxroNor.Agent.exe");
        if (!OperatingSystem.IsLinux() || File.Exists(agentExe))
        {
            return;
        }

        // The Agent the watchdog starts is a script leaving a marker; Teams is a copy of sleep named "Teams".
        var marker = Path.Combine(Path.GetTempPath(), $"agent-started-{Guid.NewGuid():N}");
        var teamsExe = Path.Combine(Path.GetTempPath(), $"teams-{Guid.NewGuid():N}", "Teams");
        Directory.CreateDirectory(Path.GetDirectoryName(teamsExe)!);
        File.Copy("/bin/sleep", teamsExe);
        File.WriteAllText(agentExe, $"#!/bin/sh\ntouch '{marker}'\n");
        File.SetUnixFileMode(agentExe, File.GetUnixFileMode(agentExe) | UnixFileMode.UserExecute);
        var processHelper = new ProcessHelper(NullLogger<ProcessHelper>.Instance);
        var watchDog = new WatchDog(NullLogger<WatchDog>.Instance, null!, Options.Create(new AppSettings()), null!, processHelper);
        try
        {
            watchDog.StartAgent();
            await Task.Delay(500);
            Assert.False(File.Exists(marker), "started without Teams");

            using var teams = Process.Start(teamsExe, "30");
            await SignalRServiceTests.WaitForAsync(() => processHelper.IsAnyProcessRunning(TeamsProcessWatcher.ProcessNames));
            var agentRunning = processHelper.IsAgentProcessRunning();
            watchDog.StartAgent();
            await Task.Delay(1000);
            teams.Kill();

            // The Agent is found by this process's name: when other processes share it, it counts as running.
            Assert.Equal(!agentRunning, File.Exists(marker));
        }
        finally
        {
            File.Delete(agentExe);
            File.Delete(marker);
            Directory.Delete(Path.GetDirectoryName(teamsExe)!, true);
        }
    }

    [Fact]
    public async Task EveryConstructorDependencyOfTheServicesIsRegistered()
    {
        // AgentServices builds the provider with ValidateOnBuild: a service whose constructor needs an unregistered
        // type fails here. Then the start's call-centre, hub and background services resolve.
        await using var agent = await AgentServices.StartAsync(withCc4All: true);

        Assert.IsType<DynamicCallService>(agent.Get<ICallService>());
        Assert.NotNull(agent.Get<ISignalRService>());
        Assert.NotNull(agent.Get<ICallCenterService>());
        Assert.NotNull(agent.Get<IQueueMonitorService>());
        Assert.NotNull(agent.Get<ISoftphoneService>());
        Assert.NotNull(agent.Get<ICustomerConfigProvider>());
        Assert.NotNull(agent.Get<IWebRtcConfigProvider>());
    }
}
