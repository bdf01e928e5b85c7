// Stand-in for Clowd.Squirrel's ReleaseEntry and UpdateInfo (the package is not served here). A releases folder
// holds a RELEASES file with one line per package, "<sha1> <file name> <size>", the file name being
// "<package>-<version>-full.nupkg" or "...-delta.nupkg".
using System.Text.RegularExpressions;

namespace Squirrel;

public class ReleaseEntry
{
    private static readonly Regex FileNamePattern =
        new(@"^(?<name>.+?)-(?<version>\d+(\.\d+){1,3}(-[0-9A-Za-z.]+)??)(-(?<kind>full|delta))?\.nupkg$", RegexOptions.IgnoreCase);

    public ReleaseEntry(string sha1, string filename, long filesize, string packageName, SemanticVersion version, bool isDelta)
    {
        SHA1 = sha1;
        Filename = filename;
        Filesize = filesize;
        PackageName = packageName;
        Version = version;
        IsDelta = isDelta;
    }

    public string SHA1 { get; }

    public string Filename { get; }

    public long Filesize { get; }

    public string PackageName { get; }

    public SemanticVersion Version { get; }

    public bool IsDelta { get; }

    public static ReleaseEntry ParseReleaseEntry(string line)
    {
        var parts = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 3 || !long.TryParse(parts[2], out var size))
        {
            throw new FormatException($"Invalid release line '{line}'");
        }

        var match = FileNamePattern.Match(parts[1]);
        if (!match.Success)
        {
            throw new FormatException($"Invalid release file name '{parts[1]}'");
        }

        return new ReleaseEntry(parts[0], parts[1], size, match.Groups["name"].Value,
            SemanticVersion.Parse(match.Groups["version"].Value),
            string.Equals(match.Groups["kind"].Value, "delta", StringComparison.OrdinalIgnoreCase));
    }

    public static List<ReleaseEntry> ParseReleaseFile(string content)
    {
        return content.Split('\n')
            .Select(l => l.Trim())
            .Where(l => l.Length > 0 && !l.StartsWith('#'))
            .Select(ParseReleaseEntry)
            .ToList();
    }

    public override string ToString()
    {
        return Filename;
    }
}

public class UpdateInfo
{
    public UpdateInfo(ReleaseEntry? currentlyInstalledVersion, ReleaseEntry futureReleaseEntry, List<ReleaseEntry> releasesToApply)
    {
        CurrentlyInstalledVersion = currentlyInstalledVersion;
        FutureReleaseEntry = futureReleaseEntry;
        ReleasesToApply = releasesToApply;
    }

    public ReleaseEntry? CurrentlyInstalledVersion { get; }

    public ReleaseEntry FutureReleaseEntry { get; }

    public List<ReleaseEntry> ReleasesToApply { get; }
}
