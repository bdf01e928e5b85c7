/*
 * IsDigitsOnly is true only when every character is ASCII 0 to 9, so an empty string also gives
 * true; SplitByCaps inserts a space before each uppercase letter except the first character,
 * turning "LotIssue" into "Lot Issue" and "ABC" into "A B C".
 */
using System.Linq;
using System.Text;

namespace Jalvorix.IxroNor.Agent.Helpers;

public static class StringExtensions
{
    public static bool IsDigitsOnly(this string str) => str.All(c => c is >= '0' and <= '9');

    public static string SplitByCaps(this string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        var stringBuilder = new StringBuilder();
        foreach (var c in input)
        {
            if (char.IsUpper(c) && stringBuilder.Length > 0)
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append(c);
        }
        return stringBuilder.ToString();
    }
}
