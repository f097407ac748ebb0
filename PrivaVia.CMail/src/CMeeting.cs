/*
 * Models meeting recurrence rules and renders each as an iCalendar RRULE value. CRecurrence holds
 * the start date, an optional end date and an optional occurrence count, and CIntervalPattern adds
 * a repeat interval. Each concrete pattern builds its rule through GetICalenderText: daily,
 * weekly, monthly by day number, monthly by relative weekday, yearly by date, and yearly by
 * relative weekday. Every output is a run of KEY=value; pairs, and end dates are formatted by
 * CMMetingItem.GetDateAsString. CDayOfTheWeekCollection turns day enum values, including the
 * grouped Day, Weekday and WeekendDay entries, into comma-separated BYDAY codes.
 */
using PrivaVia.CMail;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.CMail
{
    /// <summary>
    /// StartDate is kept on every pattern, but none of the GetICalenderText overrides write it.
    /// Only the count, the end date and the pattern-specific parts appear in the text.
    /// </summary>
    public abstract class CRecurrence
    {
        /// <summary>
        /// Member names SU..SA are written out verbatim as iCalendar BYDAY values.
        /// </summary>
        public enum DaysOfTheWeek : byte
        {
            /// <summary>
            /// The members are declared Sunday first and are emitted by name, not by number, so
            /// renaming a member changes the output.
            /// </summary>
            SU,
            MO,
            TU,
            WE,
            TH,
            FR,
            SA,
            /// <summary>
            /// Day, Weekday and WeekendDay stand for groups rather than single days, and
            /// CDayOfTheWeekCollection expands them into lists of day codes.
            /// </summary>
            Day,
            Weekday,
            WeekendDay
        }

        /// <summary>
        /// Order matters: the index plus one becomes BYSETPOS, so First gives 1; Last is written as -1.
        /// </summary>
        public enum DaysOfTheWeekIndex
        {
            First,
            Second,
            Third,
            Fourth,
            Last
        }

        public enum Month
        {
            /// <summary>
            /// January starts at 1 so that casting to int yields the BYMONTH number directly, e.g.
            /// March gives 3.
            /// </summary>
            January = 1,
            February,
            March,
            April,
            May,
            June,
            July,
            August,
            September,
            October,
            November,
            December
        }

        /// <summary>
        /// Returns only the rule parts, with no RRULE: prefix, and every part, the last one
        /// included, ends with a semicolon.
        /// </summary>
        public abstract string GetICalenderText();

        public DateTime? EndDate
        {
            get;
            set;
        }

        /// <summary>
        /// Count and end date are checked independently, so a pattern with both set writes both
        /// Count and UNTIL.
        /// </summary>
        public bool HasEnd
        {
            get { return EndDate.HasValue; }
        }

        public int? NumberOfOccurrences
        {
            get;
            set;
        }

        public DateTime StartDate
        {
            get;
            set;
        }

        public CRecurrence(DateTime startDate, int? numberOfOccurrences, DateTime? endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
            NumberOfOccurrences = numberOfOccurrences;
        }
    }

    public abstract class CIntervalPattern : CRecurrence
    {
        /// <summary>
        /// Values of zero or below are left out of the rule text, so the iCalendar default interval
        /// of 1 applies.
        /// </summary>
        public int Interval
        {
            get;
            set;
        }

        public CIntervalPattern(DateTime startDate, int? numberOfOccurrences, DateTime? endDate, int interval) : base(startDate, numberOfOccurrences, endDate)
        {
            Interval = interval;
        }
    }

    public class CDailyPattern : CIntervalPattern
    {
        /// <summary>
        /// The argument order differs from the base constructor: interval comes before count and
        /// end date here, and is passed last to CIntervalPattern.
        /// </summary>
        public CDailyPattern(DateTime startDate, int interval, int? numberOfOccurrences, DateTime? endDate) : base(startDate, numberOfOccurrences, endDate, interval)
        {
        }

        public override string GetICalenderText()
        {
            string iCalText = "FREQ=DAILY;";

            // A null count compares as false, so it is left out just like zero.
            if (NumberOfOccurrences > 0)
                iCalText += String.Format("Count={0};", NumberOfOccurrences);

            if (HasEnd)
                iCalText += String.Format("UNTIL={0};", CMMetingItem.GetDateAsString(EndDate.Value));

            if (Interval > 0)
                iCalText += String.Format("INTERVAL={0};", Interval);

            return iCalText;
        }
    }

    public class CMonthlyPattern : CIntervalPattern
    {
        public int DayOfMonth
        {
            get;
            set;
        }

        public CMonthlyPattern(DateTime startDate, int interval, int dayOfMonth, int? numberOfOccurrences, DateTime? endDate) : base(startDate, numberOfOccurrences, endDate, interval)
        {
            DayOfMonth = dayOfMonth;
        }

        public override string GetICalenderText()
        {
            string iCalText = "FREQ=MONTHLY;";

            if (NumberOfOccurrences > 0)
                iCalText += String.Format("Count={0};", NumberOfOccurrences);

            if (HasEnd)
                iCalText += String.Format("UNTIL={0};", CMMetingItem.GetDateAsString(EndDate.Value));

            if (Interval > 0)
                iCalText += String.Format("INTERVAL={0};", Interval);

            // Day 1 is not written out; the rule then falls back to the start date's day.
            if (DayOfMonth > 1)
                iCalText += String.Format("BYMONTHDAY={0};", DayOfMonth);

            return iCalText;
        }
    }

    public class CRelativeMonthlyPattern : CIntervalPattern
    {
        public DaysOfTheWeek DayOfTheWeek
        {
            get;
            set;
        }

        public DaysOfTheWeekIndex DayOfTheWeekIndex
        {
            get;
            set;
        }

        public CRelativeMonthlyPattern(DateTime startDate, int interval, DaysOfTheWeek dayOfTheWeek, DaysOfTheWeekIndex dayOfTheWeekIndex, int? numberOfOccurrences, DateTime? endDate) : base(startDate, numberOfOccurrences, endDate, interval)
        {
            DayOfTheWeek = dayOfTheWeek;
            DayOfTheWeekIndex = dayOfTheWeekIndex;
        }

        public override string GetICalenderText()
        {
            string iCalText = "FREQ=MONTHLY;";

            if (NumberOfOccurrences > 0)
                iCalText += String.Format("Count={0};", NumberOfOccurrences);

            if (HasEnd)
                iCalText += String.Format("UNTIL={0};", CMMetingItem.GetDateAsString(EndDate.Value));

            if (Interval > 0)
                iCalText += String.Format("INTERVAL={0};", Interval);

            // The single day still goes through CDayOfTheWeekCollection so that grouped values
            // expand. For example, Weekday with Last gives BYDAY=MO,TU,WE,TH,FR;BYSETPOS=-1;, the
            // last weekday of the month.
            iCalText += String.Format("BYDAY={0};", new CDayOfTheWeekCollection { DayOfTheWeek }.ICalText);
            // E.g. Second becomes BYSETPOS=2.
            iCalText += String.Format("BYSETPOS={0};", DayOfTheWeekIndex == DaysOfTheWeekIndex.Last ? -1 : (int)DayOfTheWeekIndex + 1);
            return iCalText;
        }
    }

    /// <summary>
    /// Derives from CRecurrence directly, so it has no Interval and never writes INTERVAL; the day,
    /// month and position alone pick the occurrence.
    /// </summary>
    public class CRelativeYearlyPattern : CRecurrence
    {
        public DaysOfTheWeek DayOfTheWeek
        {
            get;
            set;
        }

        public DaysOfTheWeekIndex DayOfTheWeekIndex
        {
            get;
            set;
        }

        public Month Month
        {
            get;
            set;
        }

        public CRelativeYearlyPattern(DateTime startDate, Month month, DaysOfTheWeek dayOfTheWeek, DaysOfTheWeekIndex dayOfTheWeekIndex, int? numberOfOccurrences, DateTime? endDate) : base(startDate, numberOfOccurrences, endDate)
        {
            Month = month;
            DayOfTheWeek = dayOfTheWeek;
            DayOfTheWeekIndex = dayOfTheWeekIndex;
        }

        public override string GetICalenderText()
        {
            string iCalText = "FREQ=YEARLY;";

            if (NumberOfOccurrences > 0)
                iCalText += String.Format("Count={0};", NumberOfOccurrences);

            if (HasEnd)
                iCalText += String.Format("UNTIL={0};", CMMetingItem.GetDateAsString(EndDate.Value));

            iCalText += String.Format("BYDAY={0};", new CDayOfTheWeekCollection { DayOfTheWeek }.ICalText);
            // For example, November with TH and Fourth gives BYDAY=TH;BYMONTH=11;BYSETPOS=4;.
            iCalText += String.Format("BYMONTH={0};", (int)Month);
            iCalText += String.Format("BYSETPOS={0};", DayOfTheWeekIndex == DaysOfTheWeekIndex.Last ? -1 : (int)DayOfTheWeekIndex + 1);
            return iCalText;
        }
    }

    public class CWeeklyPattern : CIntervalPattern
    {
        /// <summary>
        /// GetICalenderText reads Count on this collection, so a null collection passed to the
        /// constructor makes that call throw.
        /// </summary>
        public CDayOfTheWeekCollection DaysOfTheWeek
        {
            get;
            private set;
        }

        public DayOfWeek FirstDayOfWeek
        {
            get;
            set;
        }

        public CWeeklyPattern(DateTime startDate, int interval, CDayOfTheWeekCollection daysOfTheWeek, DayOfWeek firstDayOfWeek, int? numberOfOccurrences, DateTime? endDate) : base(startDate, numberOfOccurrences, endDate, interval)
        {
            DaysOfTheWeek = daysOfTheWeek;
            FirstDayOfWeek = firstDayOfWeek;
        }

        /// <summary>
        /// WKST is the DayOfWeek name cut to its first two letters and upper-cased, e.g. Sunday
        /// gives SU and Saturday gives SA.
        /// </summary>
        public override string GetICalenderText()
        {
            string iCalText = "FREQ=WEEKLY;";

            if (NumberOfOccurrences > 0)
                iCalText += String.Format("Count={0};", NumberOfOccurrences);

            if (HasEnd)
                iCalText += String.Format("UNTIL={0};", CMMetingItem.GetDateAsString(EndDate.Value));

            if (Interval > 0)
                iCalText += String.Format("INTERVAL={0};", Interval);

            // Monday is the iCalendar default week start, so WKST is only emitted for other days.
            if (FirstDayOfWeek != DayOfWeek.Monday)
                iCalText += String.Format("WKST={0};", FirstDayOfWeek.ToString().Substring(0, 2).ToUpperInvariant());

            // An empty collection leaves BYDAY out entirely, so the weekday is left to follow the
            // start date.
            if (DaysOfTheWeek.Count > 0)
                iCalText += String.Format("BYDAY={0};", DaysOfTheWeek.ICalText);

            return iCalText;
        }
    }

    public class CYearlyPattern : CRecurrence
    {
        public int DayOfMonth
        {
            get;
            set;
        }

        public Month Month
        {
            get;
            set;
        }

        public CYearlyPattern(DateTime startDate, Month month, int dayOfMonth, int? numberOfOccurrences, DateTime? endDate) : base(startDate, numberOfOccurrences, endDate)
        {
            Month = month;
            DayOfMonth = dayOfMonth;
        }

        public override string GetICalenderText()
        {
            string iCalText = "FREQ=YEARLY;";

            if (NumberOfOccurrences > 0)
                iCalText += String.Format("Count={0};", NumberOfOccurrences);

            if (HasEnd)
                iCalText += String.Format("UNTIL={0};", CMMetingItem.GetDateAsString(EndDate.Value));

            // Unlike CMonthlyPattern, BYMONTHDAY is written even for day 1, e.g. the 15th of March
            // gives BYMONTHDAY=15;BYMONTH=3;.
            iCalText += String.Format("BYMONTHDAY={0};", DayOfMonth);
            iCalText += String.Format("BYMONTH={0};", (int)Month);
            return iCalText;
        }
    }

    /// <summary>
    /// Days keep the order they were added in and duplicates are not removed, so a collection of MO
    /// and Weekday gives "MO,MO,TU,WE,TH,FR".
    /// </summary>
    public class CDayOfTheWeekCollection : List<CRecurrence.DaysOfTheWeek>
    {
        public string ICalText
        {
            // Writes each day code, e.g. TU stays "TU"; Day, Weekday and WeekendDay expand to their day codes.
            get { return StringUtility.Utility.Join(",", this.Select(a => ToICalDays(a))); }
        }

        private static string ToICalDays(CRecurrence.DaysOfTheWeek day)
        {
            switch (day)
            {
                case CRecurrence.DaysOfTheWeek.Day: return "SU,MO,TU,WE,TH,FR,SA";
                case CRecurrence.DaysOfTheWeek.Weekday: return "MO,TU,WE,TH,FR";
                case CRecurrence.DaysOfTheWeek.WeekendDay: return "SU,SA";
                default: return day.ToString();
            }
        }
    }
}
