// A small replacement for DateTimeExtensions (working days), written from the project's calls.
using System;

namespace DateTimeExtensions.WorkingDays
{
    /// <summary>A holiday that falls on one day a year, found by <see cref="GetInstance"/>.</summary>
    public abstract class Holiday
    {
        protected Holiday(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The holiday's date in the year, or null when it has none that year.</summary>
        public abstract DateTime? GetInstance(int year);

        public bool IsInstanceOf(DateTime date)
        {
            return GetInstance(date.Year) == date.Date;
        }
    }
}
