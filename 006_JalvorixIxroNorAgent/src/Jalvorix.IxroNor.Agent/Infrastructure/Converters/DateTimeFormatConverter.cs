/*
 * A one-way WPF converter that formats DateTime or DateTimeOffset values for display. It shows
 * "N/A" for null, for a default DateTime and for any other type.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvorix.IxroNor.Agent.Infrastructure.Converters;

public class DateTimeFormatConverter : IValueConverter
{
	private const string DefaultFormat = "MM/dd/yyyy hh:mm tt";

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value == null)
			return "N/A";

		// For a DateTimeOffset, the DateTime part keeps the stored clock time and drops the
		// offset. A default DateTimeOffset is not mapped to "N/A".
		DateTime? dateTime = value switch
		{
			DateTimeOffset offset => offset.DateTime,
			DateTime dt when dt != default => dt,
			_ => null
		};

		if (!dateTime.HasValue)
			return "N/A";

		// A non-blank string ConverterParameter overrides the default pattern. Formatting uses the
		// binding culture, so the AM/PM designator follows that culture.
		var format = string.IsNullOrWhiteSpace(parameter as string)
			? DefaultFormat
			: parameter as string;

		return dateTime.Value.ToString(format, culture);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
