/*
 * Period lengths numbered 0 to 6, where only Week carries a Description attribute.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.ManagementCabinet.Utility
{
	public enum PeriodSize
	{
		[Description("Week")]
		Week = 0,
		CalendarWeek = 1,
		Day = 2,
		Month = 3,
		CalendarMonth = 4,
		Year = 5,
		CalendarYear = 6
	}
}
