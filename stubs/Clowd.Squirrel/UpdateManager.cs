// Stand-in for Clowd.Squirrel's UpdateManager (the package is not served here), over a local releases folder
// (a path, relative to the app directory, or a file: URL) holding a RELEASES file and its full packages. An
// installed program runs from "<app directory>\app-<version>\"; a newer full package is copied into
// "<app directory>\packages\", checked against its SHA1 and unpacked (its lib\<framework>\ files) into
// "<app directory>\app-<new version>\".
// With no RELEASES file, or nothing newer in it, the future release is the installed one: no update.
// Delta packages are listed but never applied (the latest full package is).
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using Squirrel.SimpleSplat;

namespace Squirrel;

public class UpdateManager : IDisposable, IAppTools
{
    private readonly string _releasesFolder;
    private readonly SquirrelAwareApp.AppTools _tools = new();

    public UpdateManager(string urlOrPath)
    {
        _releasesFolder = Path.Combine(AppDirectory, Uri.TryCreate(urlOrPath, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : urlOrPath);
    }

    public bool IsInstalledApp => _tools.IsInstalled;

    public string AppDirectory => _tools.AppDirectory;

    public string CurrentExePath => _tools.CurrentExePath;

    public Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false)
    {
        var current = new ReleaseEntry(string.Empty, $"{PackageName}-{_tools.CurrentVersion}-full.nupkg", 0, PackageName,
            _tools.CurrentVersion, false);

        var releasesFile = Path.Combine(_releasesFolder, "RELEASES");
        var available = File.Exists(releasesFile)
            ? ReleaseEntry.ParseReleaseFile(File.ReadAllText(releasesFile))
            : new List<ReleaseEntry>();

        var latestFull = available
            .Where(r => !r.IsDelta && r.Version > current.Version)
            .OrderByDescending(r => r.Version)
            .FirstOrDefault();

        SquirrelLocator.Log(latestFull == null
            ? $"No release newer than {current.Version} in {_releasesFolder}"
            : $"Release {latestFull.Version} found in {_releasesFolder}");

        var info = latestFull == null
            ? new UpdateInfo(current, current, new List<ReleaseEntry>())
            : new UpdateInfo(current, latestFull, new List<ReleaseEntry> { latestFull });
        return Task.FromResult(info);
    }

    public async Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int>? progress = null)
    {
        var releases = releasesToDownload.ToList();
        var packages = Path.Combine(AppDirectory, "packages");
        Directory.CreateDirectory(packages);

        for (var i = 0; i < releases.Count; i++)
        {
            var release = releases[i];
            var target = Path.Combine(packages, release.Filename);
            await using (var source = File.OpenRead(Path.Combine(_releasesFolder, release.Filename)))
            await using (var destination = File.Create(target))
            {
                await source.CopyToAsync(destination);
            }

            await using (var check = File.OpenRead(target))
            {
                var sha1 = Convert.ToHexString(await SHA1.HashDataAsync(check));
                if (release.SHA1.Length > 0 && !string.Equals(sha1, release.SHA1, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(target);
                    throw new InvalidDataException($"Checksum of {release.Filename} does not match the RELEASES file");
                }
            }

            progress?.Invoke((i + 1) * 100 / releases.Count);
        }
    }

    public Task<string> ApplyReleases(UpdateInfo updateInfo, Action<int>? progress = null)
    {
        var release = updateInfo.FutureReleaseEntry;
        var package = Path.Combine(AppDirectory, "packages", release.Filename);
        var target = Path.Combine(AppDirectory, "app-" + release.Version);
        Directory.CreateDirectory(target);

        using (var zip = ZipFile.OpenRead(package))
        {
            var files = zip.Entries.Where(e => e.FullName.StartsWith("lib/", StringComparison.OrdinalIgnoreCase) && e.Name.Length > 0).ToList();
            for (var i = 0; i < files.Count; i++)
            {
                var relative = string.Join('/', files[i].FullName.Split('/').Skip(2));
                var path = Path.GetFullPath(Path.Combine(target, relative));
                if (!path.StartsWith(Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                files[i].ExtractToFile(path, true);
                progress?.Invoke((i + 1) * 100 / files.Count);
            }
        }

        SquirrelLocator.Log($"Release {release.Version} applied to {target}");
        progress?.Invoke(100);
        return Task.FromResult(target);
    }

    public static void RestartApp(string? exeToStart = null, string? arguments = null)
    {
        var tools = new SquirrelAwareApp.AppTools();
        var exeName = exeToStart ?? Path.GetFileName(tools.CurrentExePath);
        var latest = Directory.Exists(tools.AppDirectory)
            ? Directory.GetDirectories(tools.AppDirectory, "app-*")
                .Select(d => (Dir: d, Ok: SemanticVersion.TryParse(Path.GetFileName(d)[4..], out var v), Version: v))
                .Where(d => d.Ok && File.Exists(Path.Combine(d.Dir, exeName)))
                .OrderByDescending(d => d.Version)
                .Select(d => d.Dir)
                .FirstOrDefault()
            : null;
        var exe = Path.Combine(latest ?? Path.GetDirectoryName(tools.CurrentExePath)!, exeName);

        SquirrelLocator.Log($"Restarting {exe} {arguments}");
        Process.Start(new ProcessStartInfo(exe, arguments ?? string.Empty) { UseShellExecute = false });
        Environment.Exit(0);
    }

    private string PackageName => Path.GetFileNameWithoutExtension(CurrentExePath);

    public void Dispose()
    {
    }
}
