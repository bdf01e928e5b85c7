/*
 * Reports whether a string parses as an absolute http or https URI; a parsed Uri comes back even
 * when its scheme fails the check.
 */
namespace Jalvorix.Utils.Core.Helpers;

public static class UriHelper
{
    public static bool IsHttpUrl(string urlOrPath, out Uri? uri)
    {
        if (!Uri.TryCreate(urlOrPath, UriKind.Absolute, out uri))
            return false;

        return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
    }
}
