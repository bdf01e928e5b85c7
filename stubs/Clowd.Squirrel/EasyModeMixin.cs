// Stand-in for Clowd.Squirrel's shortcut helpers (the package is not served here): Windows shell shortcuts (.lnk)
// to the running program in the Start menu, on the desktop and in the Startup folder.
namespace Squirrel;

[Flags]
public enum ShortcutLocation
{
    StartMenu = 1,
    Desktop = 2,
    Startup = 4,
    AppRoot = 8
}

public static class EasyModeMixin
{
    public static void CreateShortcutForThisExe(this IAppTools tools, ShortcutLocation locations)
    {
        var target = ShortcutTarget(tools);
        foreach (var path in ShortcutPaths(tools, locations))
        {
            var shellType = OperatingSystem.IsWindows() ? Type.GetTypeFromProgID("WScript.Shell") : null;
            if (shellType == null)
            {
                SimpleSplat.SquirrelLocator.Log("Shortcuts are not supported on this system", SimpleSplat.LogLevel.Warn);
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            dynamic shell = Activator.CreateInstance(shellType)!;
            dynamic shortcut = shell.CreateShortcut(path);
            shortcut.TargetPath = target;
            shortcut.WorkingDirectory = Path.GetDirectoryName(target);
            shortcut.Save();
            SimpleSplat.SquirrelLocator.Log($"Shortcut {path} -> {target} created");
        }
    }

    public static void RemoveShortcutForThisExe(this IAppTools tools, ShortcutLocation locations)
    {
        foreach (var path in ShortcutPaths(tools, locations).Where(File.Exists))
        {
            File.Delete(path);
            SimpleSplat.SquirrelLocator.Log($"Shortcut {path} removed");
        }
    }

    private static string ShortcutTarget(IAppTools tools)
    {
        var rootExe = Path.Combine(tools.AppDirectory, Path.GetFileName(tools.CurrentExePath));
        return File.Exists(rootExe) ? rootExe : tools.CurrentExePath;
    }

    private static IEnumerable<string> ShortcutPaths(IAppTools tools, ShortcutLocation locations)
    {
        var name = Path.GetFileNameWithoutExtension(tools.CurrentExePath) + ".lnk";
        if (locations.HasFlag(ShortcutLocation.StartMenu))
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), name);
        }

        if (locations.HasFlag(ShortcutLocation.Desktop))
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name);
        }

        if (locations.HasFlag(ShortcutLocation.Startup))
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), name);
        }

        if (locations.HasFlag(ShortcutLocation.AppRoot))
        {
            yield return Path.Combine(tools.AppDirectory, name);
        }
    }
}
