// Stand-in for MahApps.Metro.IconPacks: PackIconMaterial, an icon control with a Kind; a blank placeholder (a plain
// WPF Control that takes its size and draws nothing), since the icon images are not available here.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks;

public class PackIconMaterial : Control
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconMaterialKind), typeof(PackIconMaterial), new PropertyMetadata(PackIconMaterialKind.None));

    public PackIconMaterialKind Kind
    {
        get => (PackIconMaterialKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }
}
