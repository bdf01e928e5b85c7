/*
 * Formats a seconds count as a compact duration, for example 3725 gives "1h2m5s", leaving out
 * leading units that are zero.
 */
namespace Jalvorix.Utils.Core.Helpers;

public static class TimeHelper
{
    public static string MinSeconds(int secs)
    {
        TimeSpan t = TimeSpan.FromSeconds(secs);
        return $"{(t.Hours > 0 ? t.Hours + "h" : string.Empty)}{((t.Minutes > 0 || t.Hours > 0) ? t.Minutes + "m" : string.Empty)}{t.Seconds}s";
    }
}
