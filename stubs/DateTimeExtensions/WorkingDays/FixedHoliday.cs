// A small replacement for DateTimeExtensions (working days), written from the project's calls.
using System;

namespace DateTimeExtensions.WorkingDays
{
    /// <summary>A holiday on the same month and day each year (none in a year without that day, e.g. February 29).</summary>
    public class FixedHoliday : Holiday
    {
        private readonly DayInYear _day;

        public FixedHoliday(string name, DayInYear day) : base(name)
        {
            _day = day;
        }

        public override DateTime? GetInstance(int year)
        {
            if (_day.Month < 1 || _day.Month > 12 || _day.Day < 1 || _day.Day > DateTime.DaysInMonth(year, _day.Month))
                return null;
            return new DateTime(year, _day.Month, _day.Day);
        }
    }
}
