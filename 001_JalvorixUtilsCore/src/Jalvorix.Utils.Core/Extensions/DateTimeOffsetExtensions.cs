namespace Jalvorix.Utils.Core.Extensions;

public static class DateTimeOffsetExtensions
{
    public static DateTimeOffset SetSecond(this DateTimeOffset date, int second)
    {
        return new DateTimeOffset(date.Year, date.Month, date.Day, date.Hour, date.Minute, second, date.Offset);
    }

    public static DateTimeOffset SetMinute(this DateTimeOffset date, int minute)
    {
        return new DateTimeOffset(date.Year, date.Month, date.Day, date.Hour, minute, date.Second, date.Offset);
    }

    public static DateTimeOffset SetHour(this DateTimeOffset date, int hour)
    {
        return new DateTimeOffset(date.Year, date.Month, date.Day, hour, date.Minute, date.Second, date.Offset);
    }

    public static DateTimeOffset SetDay(this DateTimeOffset date, int day)
    {
        return new DateTimeOffset(date.Year, date.Month, day, date.Hour, date.Minute, date.Second, date.Offset);
    }

    public static DateTimeOffset SetDayOfYear(this DateTimeOffset date, int dayOfYear)
    {
        return date.AddDays(dayOfYear - date.DayOfYear);
    }

    public static DateTimeOffset SetMonth(this DateTimeOffset date, int month)
    {
        return date.AddMonths(month - date.Month);
    }
}
