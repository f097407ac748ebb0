// A small replacement for DateTimeExtensions (working days), written from the project's calls.
using System;
using System.Collections.Generic;

namespace DateTimeExtensions.WorkingDays
{
    public interface IHolidayStrategy
    {
        IEnumerable<Holiday> Holidays { get; }

        bool IsHoliday(DateTime day);
    }
}
