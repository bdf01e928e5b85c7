// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): the base of the range inputs, holding a nullable
// Value that binds two-way by default.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public abstract class RadRangeBase : Control
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value),
        typeof(double?),
        typeof(RadRangeBase),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double SmallChange { get; set; } = 1;

    protected virtual void OnValueChanged(double? oldValue, double? newValue)
    {
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((RadRangeBase)d).OnValueChanged((double?)e.OldValue, (double?)e.NewValue);
    }
}
