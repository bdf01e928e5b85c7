/*
 * Formats a search-result address as a single comma-joined line in the order postal code, state,
 * city, first line, second line, leaving out any blank or whitespace-only part.
 */
using System.Text;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.Helpers;

internal static class AmanoOneExtensions
{
	public static string AddressToString(this SearchResultAddress input)
	{
		// A null address yields an empty string rather than throwing.
		if (input == null)
			return string.Empty;

		var sb = new StringBuilder();

		if (!string.IsNullOrWhiteSpace(input.PostalCode))
			sb.Append($"{input.PostalCode},");
		if (!string.IsNullOrWhiteSpace(input.State))
			sb.Append($"{input.State},");
		if (!string.IsNullOrWhiteSpace(input.City))
			sb.Append($"{input.City},");
		if (!string.IsNullOrWhiteSpace(input.AddressLine1))
			sb.Append($"{input.AddressLine1},");
		if (!string.IsNullOrWhiteSpace(input.AddressLine2))
			sb.Append(input.AddressLine2);

		// Trimming removes the trailing comma left when AddressLine2 is blank, so PostalCode
		// "12345" and City "Springfield" alone give "12345,Springfield".
		return sb.ToString().Trim(',');
	}
}
