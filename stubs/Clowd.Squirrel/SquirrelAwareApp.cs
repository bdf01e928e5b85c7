// Stand-in for Clowd.Squirrel's install hooks (the package is not served here): the installer and the updater
// start the program with "--squirrel-install|updated|obsolete|uninstall <version>" and wait for it to run the
// matching hook and exit; every other start runs the every-run hook ("--squirrel-firstrun" marks the first).
namespace Squirrel;

public delegate void SquirrelHook(SemanticVersion version, IAppTools tools);

public delegate void SquirrelRunHook(SemanticVersion version, IAppTools tools, bool firstRun);

public interface IAppTools
{
    string AppDirectory { get; }

    string CurrentExePath { get; }
}

public static class SquirrelAwareApp
{
    public static void HandleEvents(
        SquirrelHook? onInitialInstall = null,
        SquirrelHook? onAppUpdate = null,
        SquirrelHook? onAppObsoleted = null,
        SquirrelHook? onAppUninstall = null,
        SquirrelRunHook? onEveryRun = null,
        string[]? arguments = null)
    {
        var args = arguments ?? Environment.GetCommandLineArgs().Skip(1).ToArray();
        var tools = new AppTools();

        if (args.Length >= 1)
        {
            var hook = args[0].ToLowerInvariant() switch
            {
                "--squirrel-install" => onInitialInstall,
                "--squirrel-updated" => onAppUpdate,
                "--squirrel-obsolete" => onAppObsoleted,
                "--squirrel-uninstall" => onAppUninstall,
                _ => null
            };

            if (args[0].StartsWith("--squirrel-", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(args[0], "--squirrel-firstrun", StringComparison.OrdinalIgnoreCase))
            {
                var version = args.Length >= 2 && SemanticVersion.TryParse(args[1], out var v) ? v! : tools.CurrentVersion;
                SimpleSplat.SquirrelLocator.Log($"Running hook {args[0]} {version}");
                hook?.Invoke(version, tools);
                Environment.Exit(0);
                return;
            }
        }

        var firstRun = args.Any(a => string.Equals(a, "--squirrel-firstrun", StringComparison.OrdinalIgnoreCase));
        onEveryRun?.Invoke(tools.CurrentVersion, tools, firstRun);
    }

    internal sealed class AppTools : IAppTools
    {
        public AppTools()
        {
            CurrentExePath = Environment.ProcessPath ?? System.Reflection.Assembly.GetEntryAssembly()?.Location ?? string.Empty;
            var exeDirectory = Path.GetDirectoryName(CurrentExePath) ?? string.Empty;
            var dirName = Path.GetFileName(exeDirectory);

            if (dirName.StartsWith("app-", StringComparison.OrdinalIgnoreCase) &&
                SemanticVersion.TryParse(dirName[4..], out var installed))
            {
                IsInstalled = true;
                CurrentVersion = installed!;
                AppDirectory = Path.GetDirectoryName(exeDirectory) ?? exeDirectory;
            }
            else
            {
                var assemblyVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0);
                CurrentVersion = new SemanticVersion(assemblyVersion);
                AppDirectory = exeDirectory;
            }
        }

        public string AppDirectory { get; }

        public string CurrentExePath { get; }

        public bool IsInstalled { get; }

        public SemanticVersion CurrentVersion { get; }
    }
}
