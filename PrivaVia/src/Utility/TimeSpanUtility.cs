/*
 * Parses time settings written either as a TimeSpan string containing a colon or as a plain count
 * of seconds, and adds helpers that multiply a TimeSpan.
 */
using System;
using System.Globalization;
using System.Linq;
using PrivaVia;
using PrivaVia.Utility;

namespace PrivaVia.Utility
{
    public static class TimeSpanUtility
    {
        public static TimeSpan Parse(string time, TimeSpan defaultTime)
        {
            // Only null or empty text falls back to the default; whitespace reaches Parse and
            // throws FormatException.
            if (string.IsNullOrEmpty(time))
                return defaultTime;
            return Parse(time);
        }
        
        public static TimeSpan Parse(string time)
        {
            if (time == null)
                throw new ArgumentNullException(nameof(time));

            // "01:30" parses with the invariant culture as 1 hour 30 minutes; without a colon,
            // "90" means 90 seconds.
            if (time.Contains(':'))
                return TimeSpan.Parse(time, CultureInfo.InvariantCulture);

            return TimeSpan.FromSeconds(int.Parse(time));
        }

        public static bool CanParse(string time)
        {
            if (time == null)
                return false;

            // Uses the same colon rule as Parse, but TryParse here reads with the current culture.
            if (time.Contains(':'))
                return TimeSpan.TryParse(time, out var result);

            return int.TryParse(time, out var seconds);
        }
        
        public static TimeSpan Multiply(this TimeSpan multiplicand, int multiplier)
        {
            // Multiplies the tick count, so 2 minutes times 3 is 6 minutes.
            return TimeSpan.FromTicks(multiplicand.Ticks * multiplier);
        }
        
        public static TimeSpan Multiply(this TimeSpan multiplicand, Double multiplier)
        {
            // The product is truncated to whole ticks; 10 seconds times 1.5 gives exactly 15
            // seconds.
            return TimeSpan.FromTicks((long)(multiplicand.Ticks * multiplier));
        }  
    }
}
