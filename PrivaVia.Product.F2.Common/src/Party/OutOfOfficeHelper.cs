using System;

namespace PrivaVia.Product.F2.Common.Party
{
    /// <summary>
    /// Helper class for dealing with out of office
    /// </summary>
    public class OutOfOfficeHelper
    {
        /// <summary>
        /// Determines whether the current server date is equal to or between the out-of-office date range inclusive of dates
        /// </summary>
        public static bool IsOutOfOffice(bool outOfOfficeEnabled, DateTime? startDate, DateTime? endDate, DateTime serverTimeNow)
        {
            // Both bounds are inclusive. A missing start means it has already started, and a
            // missing end means it never ends.
            if (outOfOfficeEnabled)
            {
                if (startDate == null || serverTimeNow >= startDate)
                {
                    if (endDate != null)
                        return serverTimeNow <= endDate;
                    else
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the date to 23:59:59 of the same day, so an inclusive end date covers that whole
        /// day. For example, 5 March 10:00 becomes 5 March 23:59:59. Sub-second time after 23:59:59
        /// falls outside.
        /// </summary>
        public static DateTime? GetEndOfDayDate(DateTime? date)
        {
            if (date == null) return null;
            var date1 = date.GetValueOrDefault();
            return new DateTime(date1.Year, date1.Month, date1.Day, 23, 59, 59);
        }
    }
}
