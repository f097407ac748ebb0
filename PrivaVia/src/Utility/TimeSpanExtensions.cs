/*
 * Converts a TimeSpan to whole milliseconds as an int, dropping the fraction and capping at
 * int.MaxValue (about 24.8 days) rather than overflowing.
 */
using System;

namespace PrivaVia.Utility
{
    public static class TimeSpanExtensions
    {
        public static int TotalMillisecondsAsInt(this TimeSpan timeSpan)
        {
            return timeSpan.TotalMilliseconds <= int.MaxValue
                ? (int)timeSpan.TotalMilliseconds
                : int.MaxValue;
        }
    }
}
