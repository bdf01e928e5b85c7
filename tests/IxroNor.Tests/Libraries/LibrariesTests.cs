using System.Diagnostics;
using Ical.Net.DataTypes;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.Utils.Extensions;
using Jalvorix.IxroNor.Agent.Utils.ProcessHelpers;
using Jalvorix.IxroNor.Common.Logging;
using Jalvorix.Utils.Core.Helpers;
using Jalvorix.Utils.Core.Logging;
using Jalvorix.Utils.Core.Scheduling.Triggers.RRuleCalendar;
using Jalvorix.Utils.Core.TimeService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz;
using Quartz.Spi;
using Serilog;
using Serilog.Events;
using Xunit;

namespace IxroNor.Tests.Libraries;

[LogFilterEnabled]
public class LoggedLogin
{
    [Log]
    public string UserName { get; set; } = "";

    [Log(LogEventLevel.Debug)]
    public string Token { get; set; } = "";

    [Log]
    public string Password { get; set; } = "";

    public string Unmarked { get; set; } = "";
}

public class RanJob : IJob
{
    public static readonly TaskCompletionSource<bool> Ran = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task Execute(IJobExecutionContext context)
    {
        Ran.TrySetResult(true);
        return Task.CompletedTask;
    }
}

public class LibrariesTests
{
    private static ServiceProvider BuildUtils(string logPath)
    {
        // The shape of the Agent's Settings/logger.json.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["JalvorixLogging:AppName"] = "IxroNor Agent",
            ["Serilog:Using:0"] = "Serilog.Sinks.File",
            ["Serilog:MinimumLevel:Default"] = "Verbose",
            ["Serilog:WriteTo:0:Name"] = "File",
            ["Serilog:WriteTo:0:Args:path"] = logPath,
            ["Serilog:WriteTo:0:Args:formatter"] = "Jalvorix.Utils.Core.Logging.PascalCaseRenderedCompactJsonFormatter, Jalvorix.Utils.Core",
        }).Build();
        var services = new ServiceCollection();
        services.AddUtils(configuration);
        return services.BuildServiceProvider();
    }

    [Fact]
    public void Logging_writes_json_with_secrets_masked_and_marked_properties_filtered_by_level()
    {
        var logPath = Path.Combine(Path.GetTempPath(), $"ixronor-log-{Guid.NewGuid():N}.json");
        using (var provider = BuildUtils(logPath))
        {
            var logger = provider.GetRequiredService<ILogger<LibrariesTests>>();
            var login = new LoggedLogin { UserName = "agent1", Token = "tok-123", Password = "pw-secret", Unmarked = "plain" };

            AppLogLevelConfiguration.LevelSwitch.MinimumLevel = LogEventLevel.Debug;
            logger.LogInformation("Calling {Url}", "https://host/api/login?user=agent1&Password=abc123");
            logger.LogInformation("Signed in {@Login}", login);
            logger.LogDebug("Debug {@Login}", login);
            logger.LogInformation("Anonymous {@Info}", new { Name = "n1" });
            AppLogLevelConfiguration.LevelSwitch.MinimumLevel = LogEventLevel.Information;
            Log.CloseAndFlush();
        }

        var lines = File.ReadAllLines(logPath);
        File.Delete(logPath);
        var url = Assert.Single(lines, l => l.Contains("Calling"));
        Assert.Contains("Password=********", url);
        Assert.DoesNotContain("abc123", url);
        Assert.Contains("\"App\":\"IxroNor Agent\"", url);

        var info = Assert.Single(lines, l => l.Contains("Signed in"));
        Assert.Contains("\"UserName\":\"agent1\"", info);
        Assert.Contains("\"$type\":\"LoggedLogin\"", info);
        Assert.DoesNotContain("tok-123", info);
        Assert.Contains("\"Password\":\"********\"", info);
        Assert.DoesNotContain("pw-secret", info);
        Assert.DoesNotContain("plain", info);

        var debug = Assert.Single(lines, l => l.Contains("\"@l\":\"Debug\""));
        Assert.Contains("\"Token\":\"tok-123\"", debug);
        Assert.Contains("\"Name\":\"n1\"", Assert.Single(lines, l => l.Contains("Anonymous")));
    }

    [Fact]
    public void Logging_without_a_Serilog_section_writes_json_to_the_console()
    {
        // The library's default: it writes its own Serilog section (console on; Elasticsearch, OpenSearch, file off).
        var configuration = new ConfigurationBuilder().AddInMemoryCollection().Build();
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            using var factory = LoggerFactory.Create(builder => builder.AddJalvorixSerilog(configuration));
            factory.CreateLogger<LibrariesTests>().LogInformation("Default logger {Answer}", 42);
            Log.CloseAndFlush();
        }
        finally
        {
            Console.SetOut(console);
        }

        var line = Assert.Single(output.ToString().Split('\n'), l => l.Contains("Default logger 42"));
        Assert.Contains("\"Answer\":42", line);
        Assert.Contains("\"Environment\":", line);
    }

    [Fact]
    public async Task A_job_scheduled_through_the_scheduler_service_runs()
    {
        using var provider = BuildUtils(Path.Combine(Path.GetTempPath(), $"ixronor-log-{Guid.NewGuid():N}.json"));
        var scheduler = provider.GetRequiredService<ISchedulerService>();

        await scheduler.StartAsync();
        Assert.True(scheduler.ScheduleJob<RanJob>(60));
        Assert.False(scheduler.ScheduleJob<RanJob>(60));

        Assert.True(await RanJob.Ran.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.True(scheduler.IsJobScheduled<RanJob>());
        Assert.True(scheduler.UnscheduleJob<RanJob>());
        Assert.False(scheduler.IsJobScheduled<RanJob>());
        await scheduler.DestroyAsync();
    }

    [Fact]
    public void RRule_evaluator_gives_the_next_daily_and_weekly_times()
    {
        var start = new DateTimeOffset(2026, 1, 5, 10, 0, 0, TimeSpan.Zero); // a Monday

        var daily = new RRuleEvaluator(new RecurrencePattern("FREQ=DAILY;INTERVAL=2"), start);
        Assert.Equal(start.AddDays(2), daily.GetTimeAfter(start.AddHours(1)));

        var weekly = new RRuleEvaluator(new RecurrencePattern("FREQ=WEEKLY;BYDAY=MO,WE"), start);
        Assert.Equal(start.AddDays(2), weekly.GetTimeAfter(start.AddHours(1)));
        Assert.Equal(start.AddDays(7), weekly.GetTimeAfter(start.AddDays(2).AddHours(1)));

        var until = new RRuleEvaluator(new RecurrencePattern("FREQ=DAILY;UNTIL=20260107T000000Z"), start);
        Assert.Equal(start.AddDays(1), until.GetTimeAfter(start.AddHours(1)));
        Assert.Null(until.GetTimeAfter(start.AddDays(3)));
        var untilIncluded = new RRuleEvaluator(new RecurrencePattern("FREQ=DAILY;UNTIL=20260107T100000Z"), start);
        Assert.Equal(start.AddDays(2), untilIncluded.GetTimeAfter(start.AddDays(1).AddHours(1)));

        // Daily on a weekday or a month day: from a Saturday, and from 31 January past February.
        var mondays = new RRuleEvaluator(new RecurrencePattern("FREQ=DAILY;BYDAY=MO"), start.AddDays(5));
        Assert.Equal(start.AddDays(7), mondays.GetTimeAfter(start.AddDays(5).AddHours(1)));
        var thirtieth = new RRuleEvaluator(new RecurrencePattern("FREQ=DAILY;BYMONTHDAY=30"), start.AddDays(26));
        Assert.Equal(new DateTimeOffset(2026, 3, 30, 10, 0, 0, TimeSpan.Zero), thirtieth.GetTimeAfter(start.AddDays(26).AddHours(1)));
        var firstAndLastMonday = new RRuleEvaluator(new RecurrencePattern("FREQ=MONTHLY;BYDAY=MO;BYSETPOS=-1,1"), start.AddDays(-4));
        Assert.Equal(start, firstAndLastMonday.GetTimeAfter(start.AddDays(-4).AddHours(1)));

        // A month of fewer days than the start's: February from 31 January.
        var yearly = new RRuleEvaluator(new RecurrencePattern("FREQ=YEARLY;BYMONTH=2"), start.AddDays(26));
        Assert.Equal(2, yearly.GetTimeAfter(start.AddDays(26).AddHours(1))?.Month);

        // Week numbers by the first week of four days: 2028 begins on a Saturday, 2025's last days are in 2026's first week.
        var march = new DateTimeOffset(2027, 3, 1, 10, 0, 0, TimeSpan.Zero);
        var firstWeek = new RRuleEvaluator(new RecurrencePattern("FREQ=YEARLY;BYWEEKNO=1;BYDAY=MO"), march);
        Assert.Equal(new DateTimeOffset(2028, 1, 3, 10, 0, 0, TimeSpan.Zero), firstWeek.GetTimeAfter(march.AddHours(1)));
        var lastWeek = new RRuleEvaluator(new RecurrencePattern("FREQ=YEARLY;BYWEEKNO=-1;BYDAY=MO"), march.AddYears(-2));
        Assert.Equal(new DateTimeOffset(2025, 12, 22, 10, 0, 0, TimeSpan.Zero), lastWeek.GetTimeAfter(march.AddYears(-2).AddHours(1)));
    }

    [Fact]
    public void RRule_trigger_rebuilt_from_its_schedule_keeps_its_start_and_exception_dates()
    {
        var start = DateTimeOffset.UtcNow.AddHours(1);
        var trigger = TriggerBuilder.Create().WithRRuleCalendarSchedule("FREQ=DAILY", [start.AddDays(1)], start).Build();

        var rebuilt = (IOperableTrigger)trigger.GetTriggerBuilder().Build();

        Assert.Equal(start, rebuilt.ComputeFirstFireTimeUtc(null));
        rebuilt.Triggered(null);
        Assert.Equal(start.AddDays(2), rebuilt.GetNextFireTimeUtc());
    }

    [Fact]
    public void Process_helper_finds_the_processes_of_live_lock_files_and_drops_stale_ones()
    {
        var helper = new ProcessHelper(NullLogger<ProcessHelper>.Instance);
        var current = Process.GetCurrentProcess();
        var stale = Path.Combine(Path.GetTempPath(), $"{current.ProcessName}_APP_UMOJOAPPS_{int.MaxValue - 7}");
        File.WriteAllText(stale, "");

        helper.CreateAgentTmpLockFileForCurrentProcessId();

        Assert.Contains(current.Id, helper.GetAgentProcessIds(excludeCurrent: false));
        Assert.DoesNotContain(int.MaxValue - 7, helper.GetAgentProcessIds(excludeCurrent: false));
        Assert.False(File.Exists(stale));
        Assert.DoesNotContain(current.Id, helper.GetServiceProcessIds());
        File.Delete(Path.Combine(Path.GetTempPath(), $"{current.ProcessName}_APP_UMOJOAPPS_{current.Id}"));
    }

    [Fact]
    public void Offset_of_a_short_zone_name_follows_the_zone()
    {
        var expected = (int)TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles").GetUtcOffset(DateTime.UtcNow).TotalHours;

        Assert.Equal(expected, TimeZoneHelper.GetCurrentUtcOffset("PST"));
        Assert.Equal(expected, "pst".GetCurrentUtcOffset());
        Assert.Equal((int)TimeZoneInfo.FindSystemTimeZoneById("America/Anchorage").GetUtcOffset(DateTime.UtcNow).TotalHours,
            TimeZoneHelper.GetCurrentUtcOffset("AKST"));
    }
}
