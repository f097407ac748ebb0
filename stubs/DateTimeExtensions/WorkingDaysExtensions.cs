// A small replacement for DateTimeExtensions (working days), written from the project's calls.
using System;
using DateTimeExtensions.WorkingDays;

namespace DateTimeExtensions
{
    public static class WorkingDaysExtensions
    {
        /// <summary>True when the date is one of the holidays of the culture's holiday strategy.</summary>
        public static bool IsHoliday(this DateTime date, WorkingDayCultureInfo cultureInfo)
        {
            return cultureInfo.LocateHolidayStrategy(cultureInfo.Name, cultureInfo.RegionName).IsHoliday(date);
        }
    }
}
