/*
 * Registers four dependency properties for the widget's XAML to bind to: a caption, a value
 * string, a Material icon kind and an image source. Apart from that it only calls
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MahApps.Metro.IconPacks;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for StatisticWidget.xaml
/// </summary>
public partial class StatisticWidget : UserControl
{
    /// <summary>
    /// The caption and the value both default to null.
    /// </summary>
    public static readonly DependencyProperty WidgetTextProperty = DependencyProperty.Register(nameof(WidgetText), typeof(string), typeof(StatisticWidget),
            new PropertyMetadata(null));

    public static readonly DependencyProperty WidgetValueProperty =
        DependencyProperty.Register(nameof(WidgetValue), typeof(string), typeof(StatisticWidget), new PropertyMetadata(null));

    /// <summary>
    /// Defaults to PackIconMaterialKind.None until an icon is set.
    /// </summary>
    public static readonly DependencyProperty WidgetIconProperty =
        DependencyProperty.Register(nameof(WidgetIcon), typeof(PackIconMaterialKind), typeof(StatisticWidget),
            new PropertyMetadata(PackIconMaterialKind.None));

    public static readonly DependencyProperty WidgetImageSourceProperty =
        DependencyProperty.Register(nameof(WidgetImageSource), typeof(ImageSource), typeof(StatisticWidget),
            new PropertyMetadata(null));

    public StatisticWidget()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The wrappers only call GetValue and SetValue. XAML bindings set the dependency property
    /// directly, so any logic added to these setters would be bypassed; use property metadata
    /// callbacks instead.
    /// </summary>
    public string WidgetText
    {
        get => (string)GetValue(WidgetTextProperty);
        set => SetValue(WidgetTextProperty, value);
    }

    public string WidgetValue
    {
        get => (string)GetValue(WidgetValueProperty);
        set => SetValue(WidgetValueProperty, value);
    }

    public PackIconMaterialKind WidgetIcon
    {
        get => (PackIconMaterialKind)GetValue(WidgetIconProperty);
        set => SetValue(WidgetIconProperty, value);
    }

    public ImageSource WidgetImageSource
    {
        get => (ImageSource)GetValue(WidgetImageSourceProperty);
        set => SetValue(WidgetImageSourceProperty, value);
    }
}
