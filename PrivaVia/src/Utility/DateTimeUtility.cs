using System;

namespace PrivaVia.Utility
{
    public static class DateTimeUtility
    {
        /// <summary>
        /// The time the product works with: the local time of this machine.
        /// </summary>
        public static DateTime GetPrivaViaNow() => DateTime.Now;

        /// <summary>
        /// The time without the part below whole seconds, for comparing a stored time with one that
        /// went through a client; the kind is kept.
        /// </summary>
        public static DateTime TruncateMilliseconds(this DateTime date) => new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond, date.Kind);

        /// <summary>
        /// The date in the default date format of the current language.
        /// </summary>
        public static string ToDefaultDate(this DateTime date) => DateTimeHumanizer.ToDefaultDate(date);

        /// <summary>
        /// The date and time in the default formats of the current language.
        /// </summary>
        public static string ToDefaultDateTimeString(this DateTime date) => new DateTimeHumanizer().ToDefaultDateAndTime(date);

        /// <summary>
        /// Whole years from birthDate to date; the year of age is reached on the birthday itself
        /// (29 February counts as reached on 1 March in other years).
        /// </summary>
        public static int GetAge(DateTime birthDate, DateTime date)
        {
            int age = date.Year - birthDate.Year;
            if (date.Month < birthDate.Month || (date.Month == birthDate.Month && date.Day < birthDate.Day))
                age--;
            return age;
        }

        /// <summary>
        /// The later of two dates; null only when both are null.
        /// </summary>
        public static DateTime? GetLatestDate(DateTime? a, DateTime? b)
        {
            if (a == null) return b;
            if (b == null) return a;
            return a > b ? a : b;
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC; a local or unspecified time is taken as local.
        /// </summary>
        public static long ToUnixTime(this DateTime date) => new DateTimeOffset(date.Kind == DateTimeKind.Utc ? date : DateTime.SpecifyKind(date, DateTimeKind.Local)).ToUnixTimeSeconds();

        /// <summary>
        /// The local time of a count of seconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTime ToLocalTime(this long unixTime) => DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;

        /// <summary>
        /// date plus span, held at DateTime.MaxValue or MinValue where the sum would overflow; null stays null.
        /// </summary>
        public static DateTime? SafeAdd(this DateTime? date, TimeSpan span)
        {
            if (date == null) return null;
            if (span > TimeSpan.Zero && DateTime.MaxValue - date.Value < span) return DateTime.MaxValue;
            if (span < TimeSpan.Zero && date.Value - DateTime.MinValue < span.Negate()) return DateTime.MinValue;
            return date.Value + span;
        }
    }
}
