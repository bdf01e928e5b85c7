// Stand-in for the Telerik UI for WPF theming (StyleManager and the theme classes; the package is not served here).
// A theme is a named marker kept on the application and on each element; the plain WPF look is used.
using System.Windows;
using Telerik.Windows;

namespace Telerik.Windows.Controls;

public class Office2019Theme : Theme
{
    public override string Name => "Office2019";
}

public class Windows11Theme : Theme
{
    public override string Name => "Windows11";
}

public static class StyleManager
{
    public static readonly DependencyProperty ThemeProperty =
        DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(StyleManager), new PropertyMetadata(null));

    public static Theme? ApplicationTheme { get; set; }

    public static void SetTheme(DependencyObject element, Theme theme)
    {
        element.SetValue(ThemeProperty, theme);
    }

    public static Theme? GetTheme(DependencyObject element)
    {
        return (Theme?)element.GetValue(ThemeProperty) ?? ApplicationTheme;
    }
}
