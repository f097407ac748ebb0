// A small replacement for DateTimeExtensions (working days), written from the project's calls.
using System.Globalization;

namespace DateTimeExtensions
{
    /// <summary>A month and day that recur every year.</summary>
    public class DayInYear
    {
        public DayInYear(int month, int day)
        {
            Month = month;
            Day = day;
        }

        public int Month { get; }

        public int Day { get; }

        /// <summary>The day as "MM-dd", e.g. "12-24".</summary>
        public override string ToString()
        {
            return Month.ToString("00", CultureInfo.InvariantCulture) + "-" + Day.ToString("00", CultureInfo.InvariantCulture);
        }
    }
}
