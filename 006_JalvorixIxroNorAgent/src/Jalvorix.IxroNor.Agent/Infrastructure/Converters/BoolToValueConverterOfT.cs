using System.Globalization;
using System.Windows.Data;

namespace Jalvorix.IxroNor.Agent.Infrastructure.Converters;

/// <summary>
/// Converts a bool to <see cref="TrueValue"/> or <see cref="FalseValue"/>, and back.
/// </summary>
public class BoolToValueConverter<T> : IValueConverter
{
    public T? TrueValue { get; set; }

    public T? FalseValue { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is true ? TrueValue : FalseValue;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value != null && value.Equals(TrueValue);
    }
}
