/*
 * Decides whether a date is a working weekday and whether it is a holiday, for the delayed-action
 * work-hours logic. IsWorkWeekDay checks the weekday against the WeekDaysOff flag setting.
 * IsHoliday builds a CustomWorkingDayStrategy and asks the DateTimeExtensions library to judge the
 * date against it. That strategy starts from the holiday list of a base culture, removes the
 * ExcludedHolidays entries and then adds the ExtraHolidays entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using DateTimeExtensions;
using DateTimeExtensions.WorkingDays;
using DateTimeExtensions.WorkingDays.CultureStrategies;

namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    public static class DateTimeHolidayExtensions
    {
        /// <summary>
        /// The weekday is matched to FlagsDayOfWeek by enum name. If no member has that name, the
        /// date counts as a work day. Otherwise it is a work day unless its flag is set in
        /// WeekDaysOff. With the default Saturday|Sunday, a Saturday gives false and a Monday gives
        /// true.
        /// </summary>
        public static bool IsWorkWeekDay(this DateTime date)
        {
            var success = Enum.TryParse(date.DayOfWeek.ToString(), out FlagsDayOfWeek day);
            if (!success) return true;
            var daysToExclude = DelayedActionsAppSettings.WeekDaysOff.Value;
            return !daysToExclude.HasFlag(day);
        }

        public static bool IsHoliday(this DateTime date)
        {
            // A new strategy is built on every call, so each check reads the holiday settings
            // afresh. The lambda ignores the culture name it is given and always returns this
            // strategy.
            var customStrategy = new CustomWorkingDayStrategy();
            var workingDayCulture = new WorkingDayCultureInfo {LocateHolidayStrategy = (name, x) => customStrategy};

            return WorkingDaysExtensions.IsHoliday(date, workingDayCulture);
        }
    }

    class CustomWorkingDayStrategy : HolidayStrategyBase
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(CustomWorkingDayStrategy));

        public CustomWorkingDayStrategy()
        {
            // The value "None" selects the invariant culture's name. A null setting, which is the
            // default, falls through to the general server culture and then to the current thread
            // culture.
            var baseCulture = DelayedActionsAppSettings.HolidayBaseCulture.Value == "None"
                ? System.Globalization.CultureInfo.InvariantCulture.Name
                : DelayedActionsAppSettings.HolidayBaseCulture.Value;
            if (baseCulture == null)
                baseCulture = F2GeneralServerAppSettings.Culture.Value ?? System.Globalization.CultureInfo.CurrentCulture.Name;

            var workingDayCultureInfo = new WorkingDayCultureInfo(baseCulture, null);
            var strategy = workingDayCultureInfo.LocateHolidayStrategy(workingDayCultureInfo.Name, null);
            // The base holidays are copied in first so that the exclusion step can find and remove
            // them.
            foreach (var holiday in strategy.Holidays)
            {
                InnerHolidays.Add(holiday);
            }
            // Exclusions run before extras, so a date listed in both settings still ends up as a
            // holiday.
            ExcludeCustomHolidays();
            IncludeExtraHolidays();
        }

        private void ExcludeCustomHolidays()
        {
            if (!DelayedActionsAppSettings.ExcludedHolidays.HasValue) return;
            foreach (var item in DelayedActionsAppSettings.ExcludedHolidays.Value)
            {
                DateTime? removeHoldayDateTime;
                var dayInYear = new DayInYear(item.Item1, item.Item2);
                removeHoldayDateTime = null;
                try
                {
                    // The date is built in the current year. A 2/29 entry in a non-leap year
                    // throws, is logged as a warning and is skipped.
                    removeHoldayDateTime = new DateTime(DateTime.Now.Year, dayInYear.Month, dayInYear.Day);
                }
                catch (ArgumentOutOfRangeException)
                {
                    logger.Warn($"Failed attempt to create date time out of month:{dayInYear.Month} day:{dayInYear.Day}");
                    continue;
                }

                // Only the first matching holiday is removed for each entry.
                var holiday = InnerHolidays.FirstOrDefault(h => h.IsInstanceOf(removeHoldayDateTime.Value));
                if (holiday == null) continue;

                InnerHolidays.Remove(holiday);
            }
        }

        private void IncludeExtraHolidays()
        {
            if (!DelayedActionsAppSettings.ExtraHolidays.HasValue) return;
            foreach (var item in DelayedActionsAppSettings.ExtraHolidays.Value)
            {
                var dayInYear = new DayInYear(item.Item1, item.Item2);
                // The holiday is named by DayInYear's ToString text.
                var fixedHoliday = new FixedHoliday(dayInYear.ToString(), dayInYear);
                InnerHolidays.Add(fixedHoliday);
            }
        }

    }
}
