/*
 * Decides from the update settings whether self-updating is on, which needs both a non-empty
 * UpdatesPath and IsUpdatesEnabled, and only then registers Squirrel lifecycle hooks. The install,
 * first-run and update hooks create shortcuts and a per-user Run registry value that starts the
 * agent with --service. The uninstall hook removes them. A static flag shared by all instances
 * keeps creation from repeating in one process, and each hook re-checks IsEnabled. CreateManager
 * hands out UpdateManager instances over the same updates path for the other update code.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using Squirrel;
using System;
using System.IO;
using System.Reflection;
using Jalvorix.IxroNor.Agent.Settings;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class SquirrelAwareApp
{
    private readonly ILogger<SquirrelAwareApp> _logger;

    public const string AppName = "Jalvorix.IxroNor.Agent";

    private readonly string _updatesPath;

    public bool IsEnabled { get; }

    /// <summary>
    /// Dots are stripped, so "Jalvorix.IxroNor.Agent" becomes "JalvorixIxroNorAgent", which is used
    /// as the Run value name and in error messages.
    /// </summary>
    private readonly string _appName = AppName.Replace(".", string.Empty);

    private IUpdaterSysTrayService _updaterSysTrayService;

    /// <summary>
    /// Static, so it is shared by every instance in the process. It is set only after a full
    /// successful creation and cleared on removal.
    /// </summary>
    private static bool IsShortuctsCreated;

    public SquirrelAwareApp(IOptions<UpdateSettings> updateSettings, ILogger<SquirrelAwareApp> logger,
        IUpdaterSysTrayService updaterSysTrayService)
    {
        var settings = updateSettings.Value;
        _logger = logger;
        _updaterSysTrayService = updaterSysTrayService;
        _updatesPath = settings.UpdatesPath ?? string.Empty;

        // Both conditions must hold: a configured path with IsUpdatesEnabled false, or an empty
        // path with it true, gives false.
        IsEnabled = !string.IsNullOrEmpty(_updatesPath) && settings.IsUpdatesEnabled;

        if (!IsEnabled)
        {
            _logger.LogInformation("Updates is disabled in the configuration file {@UpdateSettings}", settings);

            // Returning here skips HandleEvents, so no Squirrel callbacks are registered while
            // updates are disabled.
            return;
        }
        else
        {
            _logger.LogInformation("Initializing SquirrelAwareApp {@UpdateSettings}", settings);
        }

        var onEveryRun = new SquirrelRunHook(OnEveryRun);
        // The third hook is left unset. Squirrel calls the callback matching the lifecycle event
        // the process was launched for.
        Squirrel.SquirrelAwareApp.HandleEvents(OnInitialInstall, OnAppUpdate, null, OnAppUninstall, onEveryRun);
    }
    /// <summary>
    /// Each call returns a new manager that the caller owns and must dispose.
    /// </summary>
    public UpdateManager CreateManager()
    {
        return new UpdateManager(_updatesPath);
    }
    private void CreateShortcutAndRegistry(IAppTools tools)
    {
        if (IsShortuctsCreated) return;
        try
        {
            // The manager is created and disposed around the work. A null result throws, which the
            // catch below logs.
            using (CreateManager() ?? throw new NullReferenceException("Update manager is null"))
            {
                _logger.LogInformation("Creating a shortcut");
                EasyModeMixin.CreateShortcutForThisExe(tools, ShortcutLocation.StartMenu | ShortcutLocation.Desktop | ShortcutLocation.Startup);

                // Worked path: an entry assembly at <root>\app-1.2.0\Jalvorix.IxroNor.Agent.dll
                // gives directory app-1.2.0 and parent <root>, so the start path becomes
                // <root>\Jalvorix.IxroNor.Agent.dll. This points the Run entry outside the
                // version-specific folder.
                var agentPath = Assembly.GetEntryAssembly()?.Location ??
                    throw new NullReferenceException($"Couldn't load {_appName} location");
                var agentDirectoryName = Path.GetDirectoryName(agentPath) ?? throw new NullReferenceException($"Couldn't get {_appName} directory name");
                var agentParentDirectory = Directory.GetParent(agentDirectoryName)?.FullName ??
                    throw new NullReferenceException($"Couldn't get {_appName} parent directory");

                var agentFileName = Path.GetFileName(agentPath);
                var agentStartPath = Path.Combine(agentParentDirectory, agentFileName);

                // A .dll entry assembly has its extension swapped, so the registry value always
                // names an .exe.
                if (!string.Equals(Path.GetExtension(agentStartPath), ".exe", StringComparison.InvariantCultureIgnoreCase))
                {
                    agentStartPath = Path.ChangeExtension(agentStartPath, ".exe");
                }

                _logger.LogInformation("Creating registry entries");
                CreateStartupRegistryEntry(agentStartPath);
                // This is reached only if every step above succeeded. Any exception leaves the
                // flag false, so a later hook tries again.
                IsShortuctsCreated = true;
            }
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed so the calling lifecycle hook carries on.
            _logger.LogError(e, "Create shortcut and registry failed");
        }
    }
    /// <summary>
    /// Unlike creation, this does not check the flag and always attempts removal.
    /// </summary>
    private void RemoveShortcutAndRegistry(IAppTools tools)
    {
        try
        {
            using (CreateManager() ?? throw new NullReferenceException("Update manager is null"))
            {
                _logger.LogInformation("Removing a shortcut");
                EasyModeMixin.RemoveShortcutForThisExe(tools, ShortcutLocation.StartMenu | ShortcutLocation.Desktop | ShortcutLocation.Startup);

                _logger.LogInformation("Removing registry entries");
                RemoveStartupRegistryEntry();

                IsShortuctsCreated = false;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Remove shortcut and registry failed");
        }
    }

    private void OnEveryRun(SemanticVersion version, IAppTools tools, bool firstRun)
    {
        // Only the first run after installation creates shortcuts. Later normal starts do nothing
        // here.
        if (!IsEnabled || !firstRun) return;
        _logger.LogInformation("First run event handled");
        CreateShortcutAndRegistry(tools);
    }

    private void OnAppUpdate(SemanticVersion version, IAppTools tools)
    {
        if (!IsEnabled) return;
        _logger.LogInformation("Update event handled");
        _updaterSysTrayService?.ShowTrayNotification($"Upgrade complete! IxroNor Agent has been successfully updated to version {version}.");
        CreateShortcutAndRegistry(tools);
        // After notifying the user and recreating shortcuts, the running WPF application is shut
        // down. This is a no-op when no WPF Application exists.
        System.Windows.Application.Current?.Shutdown();
    }
    private void OnAppUninstall(SemanticVersion version, IAppTools tools)
    {
        if (!IsEnabled) return;
        _logger.LogInformation("Uninstall event handled");
        RemoveShortcutAndRegistry(tools);
    }

    private void OnInitialInstall(SemanticVersion version, IAppTools tools)
    {
        if (!IsEnabled) return;
        _logger.LogInformation("Initial install event handled");
        // Shortcuts are created before the notification here, while the update hook notifies
        // first.
        CreateShortcutAndRegistry(tools);
        _updaterSysTrayService?.ShowTrayNotification($"Installation successful! IxroNor Agent version {version} is now ready to use on your system.");
    }

    private RegistryKey GetStartupRegistryEntry()
    {
        // Opens the current user's Run key writable. OpenSubKey returns null if the key is absent,
        // which the callers' null-conditional calls absorb.
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default)
            .OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);

        return rk;
    }

    private void CreateStartupRegistryEntry(string agentPath)
    {
        // The value quotes the path and appends --service, for example
        // "<root>\Jalvorix.IxroNor.Agent.exe" --service.
        GetStartupRegistryEntry()?.SetValue(_appName, $"\"{agentPath}\" --service", RegistryValueKind.String);
        _logger.LogInformation("Registry entry updated.");
    }

    private void RemoveStartupRegistryEntry()
    {
        // Passing false means a missing value does not throw.
        GetStartupRegistryEntry()?.DeleteValue(_appName, false);
    }
}
