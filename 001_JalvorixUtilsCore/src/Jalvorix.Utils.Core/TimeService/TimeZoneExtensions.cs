using Jalvorix.Utils.Core.Helpers;

namespace Jalvorix.Utils.Core.TimeService;

public static class TimeZoneExtensions
{
    public static int GetCurrentUtcOffset(this string timeZoneName)
    {
        return TimeZoneHelper.GetCurrentUtcOffset(timeZoneName);
    }
}
