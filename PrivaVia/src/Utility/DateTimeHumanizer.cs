/*
 * Formats DateTime values as localized text, relative to the local clock through DateTime.Now and
 * DateTime.Today. Every phrase and format string is passed as a key, with any arguments, to the
 * static `_` delegate bound to FileLocalizer.Default.Localize. The constructor looks up the
 * relative-time phrases once. The default format properties look up their text on every access.
 * ToDateTextWithPassedTime chooses a phrase from the elapsed time, and GetDateAsText combines that
 * phrase with the date itself.
 */
using System;

#nullable disable
namespace PrivaVia.Utility;

public class DateTimeHumanizer : ICommonDateTimeHumanizer
{
    /// <summary>
    /// Static so that the static ToDefaultDate can use it. Its value is looked up again each time
    /// it is read.
    /// </summary>
    public static string DefaultDateFormat => DateTimeHumanizer._(nameof (DefaultDateFormat));

    public string DefaultTimeFormat => DateTimeHumanizer._(nameof (DefaultTimeFormat));

    public string DefaultTimeWithSecondsFormat
    {
        get => DateTimeHumanizer._(nameof (DefaultTimeWithSecondsFormat));
    }

    public string OneSecondAgo { get; }

    public string SecondsAgoFormat { get; }

    public string AMinuteAgo { get; }

    public string MinutesAgoFormat { get; }

    public string AnHourAgo { get; }

    public string HoursAgoFormat { get; }

    public string Yesterday { get; }

    public string DaysAgoFormat { get; }

    public string OneMonthAgo { get; }

    public string MonthsAgoFormat { get; }

    public string OneYearAgo { get; }

    public string YearsAgoFormat { get; }

    public DateTimeHumanizer()
    {
        this.OneSecondAgo = DateTimeHumanizer._("one second ago");
        this.SecondsAgoFormat = DateTimeHumanizer._("{0} seconds ago");
        this.AMinuteAgo = DateTimeHumanizer._("a minute ago");
        this.MinutesAgoFormat = DateTimeHumanizer._("{0} minutes ago");
        this.AnHourAgo = DateTimeHumanizer._("an hour ago");
        this.HoursAgoFormat = DateTimeHumanizer._("{0} hours ago");
        this.Yesterday = DateTimeHumanizer._("yesterday");
        this.DaysAgoFormat = DateTimeHumanizer._("{0} days ago");
        this.OneMonthAgo = DateTimeHumanizer._("one month ago");
        this.MonthsAgoFormat = DateTimeHumanizer._("{0} months ago");
        this.OneYearAgo = DateTimeHumanizer._("one year ago");
        this.YearsAgoFormat = DateTimeHumanizer._("{0} years ago");
    }

    /// <summary>
    /// On the same day, the phrase comes from elapsed seconds. On earlier days, it comes from whole
    /// calendar days between the dates, regardless of the hour.
    /// </summary>
    public virtual string ToDateTextWithPassedTime(
        DateTime dt,
        bool showSecondsOnPassedTime = true)
    {
        // A time later than now is shown as zero seconds ago, or zero minutes ago when seconds are
        // turned off.
        if (dt.Ticks > DateTime.Now.Ticks)
            return this.GetDateAsText(dt, string.Format(showSecondsOnPassedTime ? this.SecondsAgoFormat : this.MinutesAgoFormat, 0));
        TimeSpan timeSpan = new TimeSpan(DateTime.Now.Ticks - dt.Ticks);
        if (dt.Date == DateTime.Today)
        {
            int totalSeconds = (int) timeSpan.TotalSeconds;
            // Thresholds in seconds: below 60 gives seconds, or "0 minutes" without seconds; below
            // 120 gives a minute ago; below 2700 gives whole minutes; below 5400 gives an hour
            // ago; above that, whole hours. For example, 2000 s gives 33 minutes ago, and 3000 s
            // gives an hour ago.
            return totalSeconds < 60 & showSecondsOnPassedTime ? this.GetDateAsText(dt, totalSeconds == 1 ? this.OneSecondAgo : string.Format(this.SecondsAgoFormat, totalSeconds)) : (totalSeconds < 60 && !showSecondsOnPassedTime ? this.GetDateAsText(dt, string.Format(this.MinutesAgoFormat, 0)) : (totalSeconds < 120 ? this.GetDateAsText(dt, this.AMinuteAgo) : (totalSeconds < 2700 ? this.GetDateAsText(dt, string.Format(this.MinutesAgoFormat, timeSpan.Minutes)) : (totalSeconds < 5400 ? this.GetDateAsText(dt, this.AnHourAgo) : this.GetDateAsText(dt, string.Format(this.HoursAgoFormat, timeSpan.Hours))))));
        }
        int totalDates = new TimeSpan(DateTime.Today.Ticks - dt.Date.Ticks).Days;
        if (totalDates == 1)
            return this.GetDateAsText(dt, this.Yesterday);
        if (totalDates < 30)
            return this.GetDateAsText(dt, string.Format(this.DaysAgoFormat, totalDates));
        int months = totalDates / 30;
        // Days 30–59 give months = 1, which becomes "one month ago"; from 360 days on months is 12, so
        // the year branch is used.
        if (months < 12)
            return this.GetDateAsText(dt, months <= 1 ? this.OneMonthAgo : string.Format(this.MonthsAgoFormat, months));
        // Years are whole 365-day spans, and 0 or 1 both give one year ago. For example, 362 days
        // gives 0, shown as one year ago, and 800 days gives 2 years ago.
        int years = totalDates / 365;
        return this.GetDateAsText(dt, years <= 1 ? this.OneYearAgo : string.Format(this.YearsAgoFormat, years));
    }

    /// <summary>
    /// A date from yesterday gets only the time, and timeAgo is dropped. Dates from today and older
    /// dates include timeAgo in brackets.
    /// </summary>
    private string GetDateAsText(DateTime dt, string timeAgo)
    {
        return dt.Date == DateTime.Today ? DateTimeHumanizer._("today {0:HH:mm} ({1})", dt, timeAgo) : (dt.Date == DateTime.Today.AddDays(-1.0) ? DateTimeHumanizer._("yesterday {0:HH:mm}", dt) : DateTimeHumanizer._("{0:d MMMM yyyy HH:mm} ({1})", dt, timeAgo));
    }

    public static string ToPDFDate(DateTime dateTime)
    {
        return dateTime.ToString(DateTimeHumanizer._("PDFDate#ShortFormat"));
    }

    /// <summary>
    /// A date today shown with weekday names skips the Today format and uses the this-year format.
    /// </summary>
    public virtual string ToDateText(DateTime dt, bool showWeekdayNames = false)
    {
        string format;
        if (dt.Date == DateTime.Today && !showWeekdayNames)
            format = DateTimeHumanizer._("Today#ShortFormat");
        else if (dt.Year == DateTime.Today.Year)
            format = showWeekdayNames ? DateTimeHumanizer._("ThisYearWithDay#ShortFormat") : DateTimeHumanizer._("ThisYear#ShortFormat");
        else
            format = showWeekdayNames ? DateTimeHumanizer._("OtherYearWithDay#ShortFormat") : DateTimeHumanizer._("OtherYear#ShortFormat");
        return dt.ToString(format);
    }

    /// <summary>
    /// Today uses the short Today format, not a long one.
    /// </summary>
    public virtual string ToDateTimeText(DateTime dt, bool showWeekdayNames)
    {
        string format;
        if (dt.Date == DateTime.Today && !showWeekdayNames)
            format = DateTimeHumanizer._("Today#ShortFormat");
        else if (dt.Year == DateTime.Today.Year)
            format = showWeekdayNames ? DateTimeHumanizer._("ThisYearWithDay#LongFormat") : DateTimeHumanizer._("ThisYear#LongFormat");
        else
            format = showWeekdayNames ? DateTimeHumanizer._("OtherYearWithDay#LongFormat") : DateTimeHumanizer._("OtherYear#LongFormat");
        return dt.ToString(format);
    }

    public virtual string ToShortDateText(DateTime dt)
    {
        string format;
        DateTime now = DateTime.Now;
        if (dt.Date == now.Date)
        {
            format = DateTimeHumanizer._("Today#MinimalFormat");
        }
        else
        {
            if (dt.Year == now.Year)
            {
                // Future dates in the current year give a negative span, so they also take this
                // branch. The weekday name comes from the current culture and is cut to three
                // characters with the first one uppercased; "monday" gives "Mon".
                if ((now - dt).TotalDays < 7.0)
                {
                    string str = dt.ToString("dddd");
                    return char.ToUpper(str[0]).ToString() + str.Substring(1, 2);
                }
                format = DateTimeHumanizer._("WithinYear#MinimalFormat");
            }
            else
                format = DateTimeHumanizer._("FullDate#MinimalFormat");
        }
        return dt.ToString(format);
    }

    public static string ToDefaultDate(DateTime dateTime)
    {
        return dateTime.ToString(DateTimeHumanizer.DefaultDateFormat);
    }

    public virtual string ToDefaultDate(DateTime? input)
    {
        return input.HasValue ? input.Value.ToString(DateTimeHumanizer.DefaultDateFormat) : string.Empty;
    }

    public virtual string ToDefaultDateAndTime(DateTime? input, bool showSeconds = false)
    {
        if (!input.HasValue)
            return "";
        DateTime dateTime;
        if (showSeconds)
        {
            dateTime = input.Value;
            return dateTime.ToString(string.Format("{0} {1}", DateTimeHumanizer.DefaultDateFormat, this.DefaultTimeWithSecondsFormat));
        }
        dateTime = input.Value;
        // Times of exactly 00:00 or 23:59 are treated as whole-day bounds and show only the date.
        return dateTime.Minute == 0 && dateTime.Hour == 0 || dateTime.Minute == 59 && dateTime.Hour == 23 ? input.Value.ToString(DateTimeHumanizer.DefaultDateFormat) : dateTime.ToString(string.Format("{0} {1}", DateTimeHumanizer.DefaultDateFormat, this.DefaultTimeFormat));
    }

    public virtual string ToDefaultTime(DateTime? input)
    {
        return input.HasValue ? input.Value.ToString(this.DefaultTimeFormat) : "";
    }

    private static readonly LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
}
