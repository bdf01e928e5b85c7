/*
 * Raises plain .NET events when a process with one of the given names starts or ends, using WMI
 * instance creation and deletion event queries. Both watchers start in the constructor and run
 * until CancelWatch stops them. The events carry no data, so handlers cannot tell which process
 * triggered them.
 */
using System.Management;

namespace Jalvorix.IxroNor.Agent.Utils.ProcessHelpers;

public class ProcessWatcher
{
    private readonly ManagementEventWatcher _processStartWatcher;
    private readonly ManagementEventWatcher _processEndWatcher;

    public event EventHandler<EventArgs> ProcessStart;
    public event EventHandler<EventArgs> ProcessEnd;

    public ProcessWatcher(string[] processNames)
    {
        _processStartWatcher = WatchForProcessStart(processNames);
        _processEndWatcher = WatchForProcessEnd(processNames);
    }

    public void CancelWatch()
    {
        _processStartWatcher.Stop();
        _processEndWatcher.Stop();
    }

    private ManagementEventWatcher WatchForProcessStart(string[] processNames)
    {
        return Watch(processNames, "Creation", OnProcessStarted);
    }

    private ManagementEventWatcher WatchForProcessEnd(string[] processNames)
    {
        return Watch(processNames, "Deletion", OnProcessEnded);
    }

    private ManagementEventWatcher Watch(string[] processNames, string processEvent, EventArrivedEventHandler handler)
    {
        // Names are ORed together into one filter, for example TargetInstance.Name = 'a.exe' OR
        // TargetInstance.Name = 'b.exe'.
        var targetInstanceName = string.Join(" OR ", processNames.Select(processName => "TargetInstance.Name = '" + EscapeWqlString(processName) + "'"));
        // WITHIN 10 asks WMI to poll every 10 seconds, so a notification can arrive up to that
        // long after the event.
        var queryString =
            $"SELECT TargetInstance FROM __Instance{processEvent}Event WITHIN  10 " +
            $"WHERE TargetInstance ISA 'Win32_Process' AND ({targetInstanceName})";

        // Targets the CIMV2 namespace on the local machine.
        var watcher = new ManagementEventWatcher("\\\\.\\root\\CIMV2", queryString);

        watcher.EventArrived += handler;

        watcher.Start();

        return watcher;
    }

    private static string EscapeWqlString(string value)
    {
        // Backslashes are doubled before quotes are escaped; in the other order, the backslash
        // added before each quote would itself be doubled. For example, O'Neil becomes O\'Neil. A
        // null value gives null.
        return value?.Replace("\\", "\\\\").Replace("'", "\\'");
    }

    private void OnProcessStarted(object sender, EventArrivedEventArgs e)
    {
        ProcessStart?.Invoke(this, EventArgs.Empty);
    }

    private void OnProcessEnded(object sender, EventArrivedEventArgs e)
    {
        ProcessEnd?.Invoke(this, EventArgs.Empty);
    }
}
