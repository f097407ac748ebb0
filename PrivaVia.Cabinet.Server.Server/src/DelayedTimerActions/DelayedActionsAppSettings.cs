/*
 * Declares the database-backed settings that govern delayed actions. Each setting has a key, a
 * default, a description, a setter privilege and the DelayedActions group. The work-day times are
 * read by DelayedTimerActionService. The culture, holiday lists and days off are read by the
 * holiday helpers in DateTimeHolidayExtensions.
 */
using System;
using System.Collections.Generic;
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    public static class DelayedActionsAppSettings
    {

        /// <summary>
        /// Both bounds are inclusive in IsOutsideWorkHours. If this value is not earlier than
        /// WorkDayEndTime, NextOnHours returns null.
        /// </summary>
        public static readonly DBAppSetting<TimeSpan> WorkDayStartTime = new DBAppSetting<TimeSpan>
        (
            "WorkDayStartTime",
            new TimeSpan(9, 0, 0),
            "Set for use with the Delayed actions. If delayed actions are enabled (license) and an action is done outside work time (i.e. between 'WorkDayEndTime' and 'WorkDayStartTime', this action is delayed until beginning of work time (i.e. next work day at 'WorkDayStartTime'",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.DelayedActions
        );

        /// <summary>
        /// NextOffHours returns this time on the given date whenever the date is still inside work
        /// hours.
        /// </summary>
        public static readonly DBAppSetting<TimeSpan> WorkDayEndTime = new DBAppSetting<TimeSpan>
        (
            "WorkDayEndTime",
            new TimeSpan(17, 0, 0),
            "Set for use with the Delayed actions. If delayed actions are enabled (license) and an action is done outside work time (i.e. between 'WorkDayEndTime' and 'WorkDayStartTime', this action is delayed until beginning of work time (i.e. next work day at 'WorkDayStartTime'",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.DelayedActions
        );

        /// <summary>
        /// A null default makes CustomWorkingDayStrategy fall back to the server culture or the
        /// current culture. The value "None" selects the invariant culture.
        /// </summary>
        public static readonly DBAppSetting<string> HolidayBaseCulture = new DBAppSetting<string>
        (
            "HolidayBaseCulture",
            null,
            "Base culture to use for determining work days e.g. 'da-DK' - extra holidays can be set with setting 'ExtraHolidays' and holidays can be excluded with the setting 'ExcludedHolidays'",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.DelayedActions
        );

        /// <summary>
        /// Each tuple is passed to DayInYear as (Item1, Item2), and the resulting date is taken in
        /// the current year. An entry that is no valid date in that year is logged and skipped.
        /// </summary>
        public static readonly DBAppSetting<List<Tuple<int, int>>> ExcludedHolidays = new DBAppSetting<List<Tuple<int, int>>>
        (
            "ExcludedHolidays",
            null,
            "List of dates that are part of the base holidays (set in setting 'HolidayBaseCulture') but should be excluded as holidays for this installation (e.g. '<1;1>,<2;5>,<2;29>' for january 1st and February 5th and 29th)",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.DelayedActions
        );

        /// <summary>
        /// Each entry becomes a FixedHoliday. Extras are applied after exclusions, so they win over
        /// the exclusion list.
        /// </summary>
        public static readonly DBAppSetting<List<Tuple<int, int>>> ExtraHolidays = new DBAppSetting<List<Tuple<int, int>>>
        (
            "ExtraHolidays",
            null,
            "List of dates that are not part of the base holidays (set in setting 'HolidayBaseCulture') but should be included as holidays for this installation (e.g. '<1;1>,<2;5>,<2;29>' for january 1st and February 5th and 29th)",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.DelayedActions
        );

        /// <summary>
        /// A flags value, so several days combine with bitwise OR. The default marks Saturday and
        /// Sunday as non-working.
        /// </summary>
        public static readonly DBAppSetting<FlagsDayOfWeek> WeekDaysOff = new DBAppSetting<FlagsDayOfWeek>
        (
            "WeekDaysOff",
            FlagsDayOfWeek.Saturday | FlagsDayOfWeek.Sunday,
            "This setting indicates which weekdays are considered 'non working days' when determining whether to delay actions (such as delayed inbox notifications).",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.DelayedActions
        );

    }
}
