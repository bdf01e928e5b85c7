/*
 * A one-way WPF converter that turns underscore-separated text into space-separated words, each
 * with an uppercase first letter and the rest lowercase.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Jalvorix.IxroNor.Agent.Infrastructure.Converters;

public class CapitalizeConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		var str = value?.ToString();
		if (!string.IsNullOrEmpty(str))
		{
			// Removing empty entries collapses repeated or edge underscores, so "ON__HOLD_"
			// becomes "On Hold".
			var parts = str.Split('_', StringSplitOptions.RemoveEmptyEntries);

			parts = parts
				.Select(x => x.Substring(0, 1).ToUpperInvariant() + x.Substring(1).ToLowerInvariant())
				.ToArray();

			return string.Join(" ", parts);
		}

		// Null and empty input both display as an empty string.
		return string.Empty;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Display only; binding back to the source is not supported.
		throw new NotSupportedException();
	}
}
