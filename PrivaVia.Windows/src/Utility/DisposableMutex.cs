using System;
using System.Threading;

namespace PrivaVia.Windows.Utility
{
    /// <summary>
    /// Wrapper around System.Threading.Mutex to allow simple locking in a using statement
    /// </summary>
    public class DisposableMutex : IDisposable
    {
        Mutex Mutex;

        /// <summary>
        /// The name of the named mutex this object instance encapsulates.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Timeout (in milliseconds) to wait for mutex handle. 0 or less means waiting infinitely.
        /// </summary>
        public int TimeOut { get; }

        /// <summary>
        /// Returns whether this object has a handle on the mutex.
        /// </summary>
        public bool HasHandle { get; protected set; }

        /// <summary>
        /// Create a new disposable named mutex instance with the specified timeout to wait for the mutex.
        /// </summary>
        /// <param name="name">System.Threading.Mutex name</param>
        /// <param name="timeout">Timeout (in milliseconds) to wait for mutex handle. 0 or less means wait infinitely. Else, number of milliseconds to wait</param>
        public DisposableMutex(string name, int timeout)
        {
            Name = name;
            TimeOut = timeout;
            // The mutex is shared system-wide by every process that uses the same name.
            Mutex = MutexHelper.GetMutextInstanceForEveryone(name);
            try
            {
                // WaitOne treats -1 as infinite, so a zero or negative timeout blocks until the
                // mutex is free.
                if (timeout <= 0)
                    HasHandle = Mutex.WaitOne(millisecondsTimeout: -1, exitContext: false);
                else
                    HasHandle = Mutex.WaitOne(millisecondsTimeout: timeout, exitContext: false);

                // Throwing here means no instance is returned, so a using block is never entered.
                if (!HasHandle)
                    throw new TimeoutException(String.Format("Timeout waiting for exclusive access on mutex '{0}'.", Name));
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is still acquired by this wait even though its previous owner
                // exited without releasing it. Ownership must be recorded so Dispose releases it.
                HasHandle = true;
            }
        }

        /// <summary>
        /// Create a new disposable mutex instance.
        /// </summary>
        public DisposableMutex(string name) : this(name, 0) { }

        #region IDisposable Members

        /// <summary>
        /// Release the wrapped Mutex object
        /// </summary>
        public void Dispose()
        {
            if (Mutex != null)
            {
                // Releasing a mutex this thread does not own throws, so release must happen on the
                // acquiring thread.
                if (HasHandle)
                    Mutex.ReleaseMutex();
                Mutex.Dispose();
            }
        }

        #endregion
    }
}
