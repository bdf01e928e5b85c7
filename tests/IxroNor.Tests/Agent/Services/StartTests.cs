using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Resources;
using CommandLine;
using Jalvorix.IxroNor.Agent;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.Softphone;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.ProcessHelpers;
using Jalvorix.IxroNor.MultiVideoStream;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace IxroNor.Tests.Agent.Services;

/// <summary>The program start: the command line, the watchdog's decision to start the Agent, the service graph.</summary>
public class StartTests
{
    [Fact]
    public void CommandLinePicksDesktopOrWatchdogMode()
    {
        // As Bootstrap.Start decides: the Run key starts "<exe> --service", Squirrel "--squirrel-firstrun".
        static bool Watchdog(params string[] args)
        {
            var options = Parser.Default.ParseArguments<StartupOptions>(args).Value;
            return options.FirstRun || options.StartAsService;
        }

        Assert.Equal((false, true, true), (Watchdog(), Watchdog("--service"), Watchdog("--squirrel-firstrun")));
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
    public void EveryServiceProgramRegistersResolvesWithItsDependencies()
    {
        var services = AgentServices.ProgramServices();

        // Every registration is built; a missing dependency fails. Skipped: what needs the WPF runtime or WMI (Windows
        // only), and what needs the windows and view-models Program.RegisterUi adds (it cannot be loaded on Linux).
        using var provider = services.BuildServiceProvider();
        var built = 0;
        foreach (var serviceType in services.Select(d => d.ServiceType).Where(t => !t.IsGenericTypeDefinition).Distinct())
        {
            try
            {
                Assert.NotNull(provider.GetService(serviceType));
                built++;
            }
            catch (Exception ex) when (NeedsWindows(ex) || ex.Message.Contains("Unable to resolve service for type 'Jalvorix.IxroNor.Agent.View"))
            {
            }
        }

        Assert.True(built >= 90, $"{built} services built");
    }

    [Fact]
    public void EveryImageTheCodeLoadsByPackUriIsBuiltIntoTheProgram()
    {
        // A missing one throws where it is loaded: the main window's view-model loads its icons when Bootstrap builds it.
        const string prefix = "pack://application:,,,/Jalvorix.IxroNor.Agent;component/";
        var agent = typeof(Bootstrap).Assembly;
        using var reader = new ResourceReader(agent.GetManifestResourceStream("Jalvorix.IxroNor.Agent.g.resources")!);
        var resources = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToHashSet();

        var uris = new[] { agent, typeof(MultiVideoStreamService).Assembly }.SelectMany(UserStrings)
            .Where(s => s.StartsWith(prefix) && Path.HasExtension(s)).Distinct().ToList();

        Assert.True(uris.Count > 20, $"{uris.Count} images");
        Assert.All(uris, uri => Assert.Contains(uri[prefix.Length..].ToLowerInvariant(), resources));
    }

    private static IEnumerable<string> UserStrings(Assembly assembly)
    {
        using var pe = new PEReader(File.OpenRead(assembly.Location));
        var metadata = pe.GetMetadataReader();
        for (var handle = MetadataTokens.UserStringHandle(1); !handle.IsNil; handle = metadata.GetNextHandle(handle))
        {
            yield return metadata.GetUserString(handle);
        }
    }

    private static bool NeedsWindows(Exception? ex)
    {
        for (; ex != null; ex = ex.InnerException)
        {
            if (ex is PlatformNotSupportedException)
            {
                return true;
            }

            if (ex is FileNotFoundException { FileName: { } name } && (name.StartsWith("PresentationFramework") ||
                name.StartsWith("PresentationCore") || name.StartsWith("WindowsBase") || name.StartsWith("System.Windows.Forms")))
            {
                return true;
            }
        }

        return false;
    }
}
