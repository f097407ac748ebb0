/*
 * Holds a deadline as a day offset from today, and turns an absolute date or a numeric string into
 * that offset.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	public class RelativeDate
	{
		public int Days { get; set; }
		public DateTime Deadline => DateTime.Today.AddDays( Days );

		public RelativeDate()
		{
		}

		public RelativeDate( int days )
		{
			Days = days;
		}

		public DateTime CalculateDeadlineWithTime( TimeSpan time )
		{
			return Deadline + time;
		}

		public override string ToString()
		{
			// Positive and zero offsets get a plus sign and negative ones a minus: 3 gives "+3", 0
			// gives "+0" and -2 gives "-2".
			return Days.ToString( "+0;-#" );
		}

		public static RelativeDate ToRelativeDate( NamedOrRegularDate deadline, string relativeDeadline )
		{
			// A named date without a regular date yields null.
			if( deadline != null && !deadline.RegularDate.HasValue )
				return null;

			if( deadline != null && deadline.RegularDate.HasValue )
				return new RelativeDate( ( deadline.RegularDate.Value.Date - DateTime.Today.Date ).Days );

			if( relativeDeadline.IsNullOrEmpty() )
				return null;

			return new RelativeDate( int.Parse( relativeDeadline ) );
		}
	}
}
