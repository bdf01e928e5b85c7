// Stand-in for Clowd.Squirrel's SemanticVersion (the package is not served here): major.minor.patch[.build][-tag],
// compared by its numbers, a version with a tag ranking below the same version without one.
namespace Squirrel;

public sealed class SemanticVersion : IComparable<SemanticVersion>, IEquatable<SemanticVersion>
{
    public SemanticVersion(Version version, string? release = null)
    {
        Version = version;
        Release = release ?? string.Empty;
    }

    public Version Version { get; }

    public string Release { get; }

    public static SemanticVersion Parse(string value)
    {
        return TryParse(value, out var version) ? version! : throw new ArgumentException($"'{value}' is not a version", nameof(value));
    }

    public static bool TryParse(string? value, out SemanticVersion? version)
    {
        version = null;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var dash = value.IndexOf('-');
        var numbers = dash < 0 ? value : value[..dash];
        var release = dash < 0 ? null : value[(dash + 1)..];
        if (!numbers.Contains('.'))
        {
            numbers += ".0";
        }

        if (!Version.TryParse(numbers, out var parsed))
        {
            return false;
        }

        version = new SemanticVersion(parsed, release);
        return true;
    }

    public int CompareTo(SemanticVersion? other)
    {
        if (other is null)
        {
            return 1;
        }

        var result = Normalize(Version).CompareTo(Normalize(other.Version));
        if (result != 0)
        {
            return result;
        }

        if (Release.Length == 0 || other.Release.Length == 0)
        {
            return other.Release.Length.CompareTo(Release.Length);
        }

        return string.Compare(Release, other.Release, StringComparison.OrdinalIgnoreCase);
    }

    public bool Equals(SemanticVersion? other)
    {
        return CompareTo(other) == 0;
    }

    public override bool Equals(object? obj)
    {
        return obj is SemanticVersion other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Normalize(Version), Release.ToUpperInvariant());
    }

    public override string ToString()
    {
        var text = Version.Revision > 0 ? Version.ToString(4) : Version.ToString(3 - (Version.Build < 0 ? 1 : 0));
        return Release.Length == 0 ? text : $"{text}-{Release}";
    }

    public static bool operator >=(SemanticVersion? left, SemanticVersion? right) => Compare(left, right) >= 0;

    public static bool operator <=(SemanticVersion? left, SemanticVersion? right) => Compare(left, right) <= 0;

    public static bool operator >(SemanticVersion? left, SemanticVersion? right) => Compare(left, right) > 0;

    public static bool operator <(SemanticVersion? left, SemanticVersion? right) => Compare(left, right) < 0;

    public static bool operator ==(SemanticVersion? left, SemanticVersion? right) => Compare(left, right) == 0;

    public static bool operator !=(SemanticVersion? left, SemanticVersion? right) => Compare(left, right) != 0;

    private static int Compare(SemanticVersion? left, SemanticVersion? right)
    {
        return left is null ? (right is null ? 0 : -1) : left.CompareTo(right);
    }

    private static Version Normalize(Version v)
    {
        return new Version(v.Major, Math.Max(v.Minor, 0), Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }
}
