// A small replacement for DateTimeExtensions (working days), written from the project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DateTimeExtensions.WorkingDays.CultureStrategies
{
    /// <summary>A holiday strategy over a list of holidays that subclasses fill.</summary>
    public class HolidayStrategyBase : IHolidayStrategy
    {
        protected ICollection<Holiday> InnerHolidays { get; } = new List<Holiday>();

        public IEnumerable<Holiday> Holidays => InnerHolidays;

        public virtual bool IsHoliday(DateTime day)
        {
            return InnerHolidays.Any(h => h.IsInstanceOf(day));
        }
    }
}
