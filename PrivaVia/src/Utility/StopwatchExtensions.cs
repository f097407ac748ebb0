/*
 * Times a delegate with a caller-supplied Stopwatch and logs the elapsed milliseconds at debug
 * level.
 */
using System;
using System.Diagnostics;
using PrivaVia.Log;

namespace PrivaVia.Utility
{
    public static class StopwatchExtensions
    {
        public static void Measure(this Stopwatch stopwatch, Action action, string whatAmIMeasuring, ILog logger)
        {
            // Start does not reset the stopwatch, so one that already ran logs the total: 40 ms
            // earlier plus 10 ms now logs 50 ms. If the delegate throws, neither Stop nor the log
            // line runs.
            stopwatch.Start();
            action.Invoke();
            stopwatch.Stop();
            logger.Debug($"{whatAmIMeasuring} took {stopwatch.ElapsedMilliseconds} ms");
        }

        public static T Measure<T>(this Stopwatch stopwatch, Func<T> func, string whatAmIMeasuring, ILog logger)
        {
            stopwatch.Start();
            T retval = func.Invoke();
            stopwatch.Stop();
            logger.Debug($"{whatAmIMeasuring} took {stopwatch.ElapsedMilliseconds} ms");
            return retval;
        } 
    }
}
