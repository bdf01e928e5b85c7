/*
 * Masks a named query-string value. The regex matches the key at the start of the text or after ?
 * or &, and the replacement restores that prefix and key before the mask.
 */
using System.Text.RegularExpressions;
using Serilog.Enrichers.Sensitive;

namespace Jalvorix.Utils.Core.Logging;

public class InlineUrlSecretMaskingOperator(string secretKey) : RegexMaskingOperator($"(^|[?&]{{1}}){secretKey}=([^&]*)",
    RegexOptions.Compiled | RegexOptions.IgnoreCase)
{
    private readonly string _secretKey = secretKey;

    protected override string PreprocessMask(string mask) => "$1" + _secretKey + "=" + mask;
}
