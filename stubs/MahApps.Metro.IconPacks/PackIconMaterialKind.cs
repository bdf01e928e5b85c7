// Stand-in for MahApps.Metro.IconPacks: the kinds of Material icon (None, and a few for the statistic widgets).
namespace MahApps.Metro.IconPacks;

public enum PackIconMaterialKind
{
    None,
    Phone,
    Clock,
    Timer,
    Account
}
