/*
 * Finds, starts and kills processes that share the current executable's name, telling agent and
 * watchdog instances apart by empty marker files in the temp folder, named
 * {processName}_{marker}_{pid}. The Create methods write such a file for the current process. The
 * Get...ProcessIds methods read these files, delete any whose pid no longer matches a running
 * same-name process, and fall back to the process list when there are fewer files than running
 * instances. KillProcesses removes a process's marker files once it has exited.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Jalvorix.Utils.Core.Extensions;

namespace Jalvorix.IxroNor.Agent.Utils.ProcessHelpers;

public class ProcessHelper
{
    private readonly ILogger<ProcessHelper> _logger;
    public const string AgentProcessName = "Jalvorix.IxroNor.Agent";
    /// <summary>
    /// Both marker constants below end with this text, so a pattern built on it matches agent and
    /// watchdog files alike.
    /// </summary>
    private const string JalvorixFileMarker = "UMOJOAPPS";
    private const string AgentAppFileMarker = "APP_UMOJOAPPS";
    private const string WatchdogAppFileMarker = "WATCHDOG_UMOJOAPPS";

    public ProcessHelper(ILogger<ProcessHelper> logger)
    {
        _logger = logger;
    }

    public bool IsAgentProcessRunning() => GetAgentProcessIds().Any();

    /// <summary>
    /// Watchdog pids, plus the current pid when excludeCurrent is set, are passed only as
    /// exclusions for the process-list fallback. The agent pids found by marker file are returned
    /// unfiltered.
    /// </summary>
    public List<int> GetAgentProcessIds(bool excludeCurrent = true)
    {
        Process current = Process.GetCurrentProcess();
        Process[] runnedProcesses = Process.GetProcessesByName(current.ProcessName);

        var ids = GetProcessIdsByTmpLockFiles(current.ProcessName, WatchdogAppFileMarker, runnedProcesses);

        if (excludeCurrent && !ids.Contains(current.Id))
        {
            ids.Add(current.Id);
        }

        return GetProcessIds(current.ProcessName, AgentAppFileMarker, runnedProcesses, ids);
    }

    /// <summary>
    /// Mirror of GetAgentProcessIds with the roles swapped: agent pids become exclusions, and
    /// watchdog files and the fallback supply the result.
    /// </summary>
    public List<int> GetServiceProcessIds(bool excludeCurrent = true)
    {
        Process current = Process.GetCurrentProcess();
        Process[] runnedProcesses = Process.GetProcessesByName(current.ProcessName);

        var ids = GetProcessIdsByTmpLockFiles(current.ProcessName, AgentAppFileMarker, runnedProcesses);

        if (excludeCurrent && !ids.Contains(current.Id))
        {
            ids.Add(current.Id);
        }

        return GetProcessIds(current.ProcessName, WatchdogAppFileMarker, runnedProcesses, ids);
    }

    public void CreateAgentTmpLockFileForCurrentProcessId()
    {
        Process current = Process.GetCurrentProcess();

        var processId = current.Id;
        var file = $"{current.ProcessName}_{AgentAppFileMarker}_{processId}";

        // Creates a zero-length file whose name alone carries the role and the pid.
        File.Create(Path.Combine(Path.GetTempPath(), file));
    }

    public void CreateServiceTmpLockFileForCurrentProcessId()
    {
        Process current = Process.GetCurrentProcess();

        var processId = current.Id;
        var file = $"{current.ProcessName}_{WatchdogAppFileMarker}_{processId}";

        File.Create(Path.Combine(Path.GetTempPath(), file));
    }

    /// <summary>
    /// Each pid is handled in its own try block, so one failure is logged and the loop continues.
    /// The lock files are removed only after the process has exited within 60 seconds; on a timeout
    /// the exception skips that cleanup.
    /// </summary>
    public void KillProcesses(List<int> ids)
    {
        foreach (int id in ids)
        {
            _logger.LogWarning("Killing process... PID={PID}", id);
            try
            {
                var process = Process.GetProcessById(id);
                process.Kill();

                if (!process.WaitForExit(60000))
                {
                    throw new Exception($"Couldn't kill the process with id={id} during 60000 milliseconds.");
                }

                CleanupTmpLockFilesForProcessId(id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to kill the process PID={PID}", id);
            }
        }
    }

    public void KillCefProcesses()
    {
        int processId = 0;
        try
        {
            // One try covers the whole loop, so the first failing Kill ends it. processId keeps
            // the last pid attempted, for the error log.
            Process[] runnedProcesses = Process.GetProcessesByName("CefSharp.BrowserSubprocess");

            foreach (var p in runnedProcesses)
            {
                processId = p.Id;
                _logger.LogInformation("Killing CEFs process... PID={PID}", p.Id);
                p.Kill();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to kill the process PID={PID}", processId);
        }
    }


    /// <summary>
    /// The working directory is set to the executable's own folder. With UseShellExecute false, the
    /// path must name an executable file.
    /// </summary>
    public void StartProcess(string path)
    {
        Process process = new Process()
        {
            StartInfo =
            {
                FileName = path,
                WorkingDirectory = Path.GetDirectoryName(path),
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Normal
            }
        };

        var isStarted = process.Start();
        if (!isStarted)
        {
            _logger.LogError("Cannot start agent from path {Path}", path);
            throw new Exception("Cannot start agent");
        }
    }

    public bool IsProcessRunning(string processName)
    {
        // An exact, case-sensitive match on ProcessName, unlike IsAnyProcessRunning below.
        return Process.GetProcesses().Any(p => p.ProcessName == processName);
    }

    public bool IsAnyProcessRunning(string[] processNames)
    {
        // A null or empty list means there is nothing to look for, so the result is false.
        if (processNames == null || processNames.Length == 0)
        {
            return false;
        }
        return Process.GetProcesses().Any(p => processNames.Any(pn => pn.Equals(p.ProcessName, StringComparison.InvariantCultureIgnoreCase)));
    }

    private void CleanupTmpLockFilesForProcessId(int pid)
    {
        // Matches both the agent and the watchdog file for this pid through the shared marker
        // suffix.
        var lockFiles = Directory.GetFiles(Path.GetTempPath(), $"*_{JalvorixFileMarker}_{pid}");
        foreach (var file in lockFiles)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// Example: with prefix "X_M_" and files X_M_10 and X_M_20, where only pid 10 is running, the
    /// method parses 10 and 20, keeps 10, deletes X_M_20 and returns [10].
    /// </summary>
    private List<int> GetProcessIdsByTmpLockFiles(string processName, string marker, Process[] runnedProcesses)
    {
        var fileStartsWith = $"{processName}" + "_" + $"{marker}" + "_";
        var tmpPath = Path.GetTempPath();

        var files = Directory
            .GetFiles(tmpPath, fileStartsWith + "*")
            .Select(Path.GetFileName);

        // The pid is whatever remains after the prefix is removed from the file name.
        var extractedIds = files
            .Select(f => f != null ? int.Parse(f.Replace(fileStartsWith, "", StringComparison.OrdinalIgnoreCase)) : -1)
            .ToList();

        var existingIds = extractedIds
            .Where(f => runnedProcesses.Any(p => p.Id == f))
            .ToList();

        // These names belong to live pids; they are kept, and every other matching file is deleted
        // as stale.
        var filesToDelete = existingIds
            .Select(id => $"{fileStartsWith}{id}");

        files.Except(filesToDelete)
            .ForEach((fileName) =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        File.Delete(Path.Combine(tmpPath, fileName));
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Deleting file '{fileName}' failed.");
                }
            });

        return existingIds;
    }

    /// <summary>
    /// The condition uses Length - 1 to allow for the current process. For example, 4 running
    /// instances and 2 marker files give 2 &lt; 3, so any unmarked, non-excluded processes are
    /// appended, oldest first. With 3 running instances, 2 &lt; 2 is false and only the file pids
    /// are returned.
    /// </summary>
    private List<int> GetProcessIds(string processName, string marker, Process[] runnedProcesses, List<int> excludeIds = null)
    {
        var fileIds = GetProcessIdsByTmpLockFiles(processName, marker, runnedProcesses);

        if (fileIds.Count() < runnedProcesses.Length - 1)
        {
            var missingProcessList = runnedProcesses
                .Where(p => !fileIds.Contains(p.Id))
                .OrderBy(p => p.StartTime)
                .ToList();
            if (excludeIds != null)
            {
                missingProcessList = missingProcessList.Where(p => !excludeIds.Contains(p.Id)).ToList();
            }

            if (missingProcessList.Count > 0)
            {

                _logger.LogWarning("Additional processes found from process list: " + string.Join(',', missingProcessList.Select(p => p.Id)));
            }

            fileIds.AddRange(missingProcessList.Select(p => p.Id));
        }

        return fileIds.ToList();
    }
}
