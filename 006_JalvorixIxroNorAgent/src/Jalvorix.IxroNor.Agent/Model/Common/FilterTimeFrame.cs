/*
 * A closed set of named time frames, each of which turns a supplied "now" into a from/to range.
 * Frames are compared by their Type text, and weeks begin on Sunday because DayOfWeek counts
 * Sunday as 0. "Today", "current week" and "current month" end at now, the rolling frames subtract
 * a fixed span from now, and the "last" frames end one millisecond before the current period
 * starts.
 */
using System;

namespace Jalvorix.IxroNor.Agent.Model.Common;

public class FilterTimeFrame
{
	/// <summary>
	/// Custom has no computed range, so GetTimeRange returns null for it.
	/// </summary>
	public static readonly FilterTimeFrame Custom = new("Custom");
	public static readonly FilterTimeFrame Today = new("Today");
	public static readonly FilterTimeFrame Last24Hours = new("Last 24 hours");
	public static readonly FilterTimeFrame Yesterday = new("Yesterday");
	public static readonly FilterTimeFrame Last5Days = new("Last 5 days");
	public static readonly FilterTimeFrame Last7Days = new("Last 7 days");
	public static readonly FilterTimeFrame CurrentWeek = new("Current week");
	public static readonly FilterTimeFrame LastWeek = new("Last week");
	public static readonly FilterTimeFrame Last2Weeks = new("Last 2 weeks");
	public static readonly FilterTimeFrame CurrentMonth = new("Current month");
	public static readonly FilterTimeFrame LastMonth = new("Last month");

	public string Type { get; private set; }

	/// <summary>
	/// The private constructor limits instances to the static fields above.
	/// </summary>
	private FilterTimeFrame(string type)
	{
		Type = type;
	}

	/// <summary>
	/// The caller supplies now, so results keep its DateTime Kind and can be tested with fixed
	/// times. Null means the frame has no fixed range.
	/// </summary>
	public (DateTime FromDate, DateTime ToDate)? GetTimeRange(DateTime now)
	{
		var dateTo = now;
		var dateFrom = now;

		if (Type == Today.Type)
		{
			dateTo = now;
			dateFrom = dateTo.Date;
		}
		else if (Type == Last24Hours.Type)
		{
			dateTo = now;
			dateFrom = dateTo.AddHours(-24);
		}
		else if (Type == Yesterday.Type)
		{
			var dateTemp = now.Date;

			// Midnight today minus 1 ms gives 23:59:59.999 yesterday, and its Date gives the start
			// at 00:00 yesterday.
			dateTo = dateTemp.AddMilliseconds(-1);
			dateFrom = dateTo.Date;
		}
		else if (Type == Last5Days.Type)
		{
			dateTo = now;
			dateFrom = now.AddDays(-5);
		}
		else if (Type == Last7Days.Type)
		{
			dateTo = now;
			dateFrom = now.AddDays(-7);
		}
		else if (Type == CurrentWeek.Type)
		{
			dateTo = now;
			// On a Wednesday at 15:00, stepping back 3 days gives Sunday, so the range is Sunday
			// 00:00 to Wednesday 15:00.
			var dateTemp = dateTo.AddDays(-(int) dateTo.DayOfWeek);
			dateFrom = dateTemp.Date;
		}
		else if (Type == LastWeek.Type)
		{
			var dateTemp = now.AddDays(-(int) now.DayOfWeek);
			dateTemp = dateTemp.Date;
			// Going back from this Sunday's midnight gives Saturday 23:59:59.999 as the end, and
			// six days earlier gives the previous Sunday 00:00 as the start.
			dateTo = dateTemp.AddMilliseconds(-1);

			dateTemp = dateTo.AddDays(-6);
			dateFrom = dateTemp.Date;
		}
		else if (Type == Last2Weeks.Type)
		{
			dateTo = now;
			dateFrom = now.AddDays(-14);
		}
		else if (Type == CurrentMonth.Type)
		{
			dateTo = now;
			// On the 10th at 09:00, stepping back 9 days gives the 1st at 09:00, and Date moves
			// that to midnight.
			var temp = dateTo.AddDays(-dateTo.Day + 1);
			dateFrom = temp.Date;
		}
		else if (Type == LastMonth.Type)
		{
			var dateTemp = now.AddDays(-now.Day + 1);
			dateTemp = dateTemp.Date;

			// The end is the last millisecond of the previous month. Subtracting that date's day
			// number reaches the final millisecond of the month before, and adding 1 ms lands on
			// the 1st of the previous month at 00:00.
			dateTo = dateTemp.AddMilliseconds(-1);
			dateTemp = dateTo.AddDays(-dateTo.Day);
			dateFrom = dateTemp.AddMilliseconds(1);
		}
		else
		{
			return null;
		}

		return (dateFrom, dateTo);
	}
}
