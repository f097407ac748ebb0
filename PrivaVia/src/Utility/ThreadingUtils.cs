/*
 * Runs an action on its own thread with a time limit, and provides randomized sleeps.
 * ExecuteWithTimeout starts a background thread in the requested apartment and waits up to the
 * timeout. It then either reports completion or rethrows the action's failure wrapped in
 * TargetInvocationException. If the limit passes, it requests an abort and waits at most
 * abortTimeout longer before returning false. Execute turns the action's outcome into an exception
 * value that the worker stores in a captured variable, which the caller reads after Join.
 */
using System;
using System.Threading;
using PrivaVia.Log;

namespace PrivaVia.Utility
{
    public class ThreadingUtils
    {
        private static ILog _logger = LogManager.GetLogger(typeof(ThreadingUtils));

        public static bool ExecuteWithTimeout(TimeSpan timeout, TimeSpan abortTimeout, Action action, ApartmentState apartmentState = ApartmentState.MTA)
        {
            // Written by the worker and read only after Join succeeds, which makes the write
            // visible to this thread.
            Exception exceptionFromThread = null;

            var thread = new Thread(() =>
            {
                try
                {
                    LogThreadStart(timeout, abortTimeout, apartmentState);
                    exceptionFromThread = Execute(action);
                }
                finally
                {
                    LogThreadEnd();
                }

            });
            // A background thread does not keep the process alive if the action never finishes.
            thread.IsBackground = true;
            // The apartment must be set before Start; setting it afterwards throws.
            thread.SetApartmentState(apartmentState);
            thread.Start();

            if (thread.Join(timeout))
            {
                if (exceptionFromThread == null) return true;
                // The action's own exception becomes the InnerException.
                throw new System.Reflection.TargetInvocationException("Exception executing action", exceptionFromThread);
            }

            // The abort is requested from a pool thread while the caller waits at most
            // abortTimeout for the worker to end; false is returned either way.
            ThreadPool.QueueUserWorkItem(o => { thread.Abort(); });
            thread.Join(abortTimeout);

            return false;
        }

        private static void LogThreadStart(TimeSpan timeout, TimeSpan abortTimeout, ApartmentState apartmentState)
        {
            _logger.DebugFormat("{3} thread {0} started with timeout {1} + {2}", CurrentThreadId, timeout, abortTimeout, apartmentState);
        }

        private static void LogThreadEnd()
        {
            _logger.DebugFormat("Thread {0} ended", CurrentThreadId);
        }

        private static string CurrentThreadId
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId.ToString();
            }
        }

        private static Exception Execute(Action action)
        {
            try
            {
                action.Invoke();
                return null;
            }
            catch (ThreadAbortException)
            {
                // An abort counts as no error, since the timeout path has already decided to
                // return false.
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private static int RandomizerSeed = Environment.TickCount;
        /// <summary>
        /// Each thread gets its own Random because Random is not thread-safe. Seeds start at the
        /// tick count and are incremented atomically, so threads created in the same tick still get
        /// different sequences.
        /// </summary>
        private static readonly ThreadLocal<Random> Randommizer = new ThreadLocal<Random>(() => new Random(Interlocked.Increment(ref RandomizerSeed)));

        public static void SleepRandomTime(int min, int max)
        {
            // max is exclusive, so (100, 200) sleeps between 100 and 199 ms; a min greater than
            // max throws ArgumentOutOfRangeException.
            var sleepTime = Randommizer.Value.Next(min, max);

            Thread.Sleep(sleepTime);
        }
    }
}
