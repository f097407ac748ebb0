// A small replacement for DateTimeExtensions (working days), written from the project's calls.
using System;

namespace DateTimeExtensions.WorkingDays
{
    /// <summary>A holiday a number of days from Easter Sunday (Gregorian), optionally only up to a last year.</summary>
    public class EasterBasedHoliday : Holiday
    {
        private readonly int _daysFromEaster;
        private readonly int _lastYear;

        public EasterBasedHoliday(string name, int daysFromEaster, int lastYear = int.MaxValue) : base(name)
        {
            _daysFromEaster = daysFromEaster;
            _lastYear = lastYear;
        }

        public override DateTime? GetInstance(int year)
        {
            if (year > _lastYear)
                return null;
            return EasterSunday(year).AddDays(_daysFromEaster);
        }

        /// <summary>The anonymous Gregorian computus.</summary>
        private static DateTime EasterSunday(int year)
        {
            int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4;
            int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }
    }
}
