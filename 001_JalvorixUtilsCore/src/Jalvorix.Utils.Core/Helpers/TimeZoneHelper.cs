/*
 * Turns US time-zone abbreviations into Windows zone IDs, resolves them through TimeZoneConverter
 * and converts UTC times into that zone. GetCurrentUtcOffset works by converting the current UTC
 * instant and subtracting the two wall-clock times.
 */
using TimeZoneConverter;

namespace Jalvorix.Utils.Core.Helpers;

public static class TimeZoneHelper
{
    public static int GetCurrentUtcOffset(string timeZoneName)
    {
        var dt = DateTime.UtcNow;
        var diff = ConvertFromUtc(dt, timeZoneName) - dt;
        // Only the whole-hour part of the difference is returned, so a zone at -3:30 yields -3.
        return diff.Hours;
    }

    public static DateTime ConvertFromUtc(DateTime time, string timeZoneName)
    {
        var convertedName = ConvertSystemTimeZoneName(timeZoneName);
        var timeZone = TZConvert.GetTimeZoneInfo(convertedName);
        return TimeZoneInfo.ConvertTimeFromUtc(time, timeZone);
    }

    public static string ConvertSystemTimeZoneName(string timeZoneName)
    {
        // Matching ignores case, and any unlisted abbreviation falls back to Eastern Standard Time
        // rather than failing.
        return timeZoneName.ToUpper() switch
        {
            "EST" => "Eastern Standard Time",
            "PST" => "Pacific Standard Time",
            "MST" => "Mountain Standard Time",
            "CST" => "Central Standard Time",
            "HST" => "Hawaiian Standard Time",
            "AKST" => "Alaskan Standard Time",
            "AST" => "Atlantic Standard Time",
            "NST" => "Newfoundland Standard Time",
            _ => "Eastern Standard Time"
        };
    }
}
