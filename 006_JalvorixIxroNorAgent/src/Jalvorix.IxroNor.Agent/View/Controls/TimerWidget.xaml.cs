/*
 * Registers caption, time value and icon image dependency properties for the timer widget's XAML.
 * It also has a plain TimerKind that cannot be bound.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvorix.IxroNor.Agent.Model.Enums;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for TimerWidget.xaml
/// </summary>
public partial class TimerWidget : UserControl
{
    public static readonly DependencyProperty TimerTextProperty = DependencyProperty.Register(nameof(TimerText), typeof(string), typeof(TimerWidget),
            new PropertyMetadata(null));

    /// <summary>
    /// The widget shows 00:00 until a value is set.
    /// </summary>
    public static readonly DependencyProperty TimerValueProperty =
        DependencyProperty.Register(nameof(TimerValue), typeof(string), typeof(TimerWidget),
            new PropertyMetadata("00:00"));

    public static readonly DependencyProperty TimerIconProperty =
        DependencyProperty.Register(nameof(TimerIcon), typeof(ImageSource), typeof(TimerWidget), new PropertyMetadata(null));

    public TimerWidget()
    {
        InitializeComponent();
    }

    /// <summary>
    /// An ordinary init-only property, not a dependency property. It can be set only during object
    /// initialization and raises no change notification.
    /// </summary>
    public TimerKind TimerKind { get; init; }

    public string TimerText
    {
        get => (string)GetValue(TimerTextProperty);
        set => SetValue(TimerTextProperty, value);
    }

    public string TimerValue
    {
        get => (string)GetValue(TimerValueProperty);
        set => SetValue(TimerValueProperty, value);
    }

    public ImageSource TimerIcon
    {
        get => (ImageSource)GetValue(TimerIconProperty);
        set => SetValue(TimerIconProperty, value);
    }
}
