/*
 * Wraps TimeSpan and DateTime construction and arithmetic so callers can pass long values. Every
 * argument except the day count in AddDays goes through Convert.ToInt32, which throws
 * OverflowException outside the int range.
 */
using System;

namespace PrivaVia.F2.SelfService.Common.Time
{
	public static class DateTimeSpan
	{
		public static TimeSpan NewTimeSpan(long days, long hours, long minutes, long seconds)
		{
			return new TimeSpan(Convert.ToInt32(days), Convert.ToInt32(hours), Convert.ToInt32(minutes), Convert.ToInt32(seconds));
		}

		public static DateTime NewDateTime(long year, long month, long day)
		{
			return new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
		}

		public static DateTime AddDays(DateTime date, long days)
		{
			// Cast to double rather than narrowed, so day counts beyond int range still reach
			// DateTime.AddDays.
			return date.AddDays((double) days);
		}

		public static DateTime AddYears(DateTime date, long years)
		{
			return date.AddYears(Convert.ToInt32(years));
		}

		public static DateTime AddMonths(DateTime date, long months)
		{
			return date.AddMonths(Convert.ToInt32(months));
		}
	}
}
