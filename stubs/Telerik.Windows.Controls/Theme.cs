// Stand-in for Telerik UI for WPF's theme base class (the package is not served here): a named theme marker.
namespace Telerik.Windows;

public abstract class Theme
{
    public abstract string Name { get; }

    public override string ToString()
    {
        return Name;
    }
}
