using System;
using System.Threading.Tasks;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Runs an action again while its exception matches a retry predicate. When the retries run out
    /// the last exception goes to the exceeded handler; an exception that matches the cancel
    /// predicate instead goes to the cancel handler at once. A missing handler rethrows, and so
    /// does an exception that matches neither predicate. Between attempts it waits a random time
    /// from minDelayMs to maxDelayMs.
    /// </summary>
    public static class ExceptionRetryManager
    {
        private static readonly Random DelayRandom = new Random();

        /// <summary>
        /// Whether ex, or an exception inside it (inner or aggregated), is a T.
        /// </summary>
        public static bool ExceptionHasType<T>(this Exception ex) where T : Exception
        {
            if (ex == null) return false;
            if (ex is T) return true;
            if (ex is AggregateException aggregate)
                foreach (Exception inner in aggregate.InnerExceptions)
                    if (inner.ExceptionHasType<T>()) return true;
            return ex.InnerException.ExceptionHasType<T>();
        }

        public static void Retry(Action action, Func<Exception, bool> retryPredicate, Action<Exception> retryExceededHandler = null,
            Func<Exception, bool> cancelPredicate = null, Action<Exception> cancelHandler = null, int retryCount = 3, int minDelayMs = 0, int maxDelayMs = 0)
        {
            RetryAsync(() => { action(); return Task.CompletedTask; }, retryPredicate, retryExceededHandler, cancelPredicate, cancelHandler, retryCount, minDelayMs, maxDelayMs)
                .GetAwaiter().GetResult();
        }

        /// <summary>
        /// Only a TException is retried or handed to the handler; any other exception propagates.
        /// </summary>
        public static void Retry<TException>(Action action, Func<TException, bool> retryPredicate, Action<TException> retryExceededHandler = null, int retryCount = 3)
            where TException : Exception
        {
            Retry(action, ex => ex is TException t && retryPredicate(t),
                retryExceededHandler == null ? null : new Action<Exception>(ex => retryExceededHandler((TException)ex)), null, null, retryCount);
        }

        public static async Task RetryAsync(Func<Task> action, Func<Exception, bool> retryPredicate, Action<Exception> retryExceededHandler = null,
            Func<Exception, bool> cancelPredicate = null, Action<Exception> cancelHandler = null, int retryCount = 3, int minDelayMs = 0, int maxDelayMs = 0)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    await action();
                    return;
                }
                catch (Exception ex) when (retryPredicate(ex))
                {
                    if (attempt >= retryCount)
                    {
                        if (retryExceededHandler == null) throw;
                        retryExceededHandler(ex);
                        return;
                    }
                }
                catch (Exception ex) when (cancelPredicate != null && cancelPredicate(ex))
                {
                    if (cancelHandler == null) throw;
                    cancelHandler(ex);
                    return;
                }
                int delay;
                lock (DelayRandom)
                    delay = DelayRandom.Next(minDelayMs, Math.Max(minDelayMs, maxDelayMs) + 1);
                if (delay > 0)
                    await Task.Delay(delay);
            }
        }
    }
}
