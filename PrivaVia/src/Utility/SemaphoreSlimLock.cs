/*
 * Provides an async mutual-exclusion lock. WaitAsync takes the single count of a SemaphoreSlim and
 * returns an IDisposable whose disposal releases it, so a caller can hold the lock inside a using
 * block that spans awaits.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrivaVia.Utility
{
    public class SemaphoreSlimLock
    {
        public SemaphoreSlim Semaphore { get; private set; }

        public SemaphoreSlimLock()
        {
            // An initial count of 1 lets one holder in at a time.
            Semaphore = new SemaphoreSlim(1);
        }

        public async Task<IDisposable> WaitAsync()
        {
            await Semaphore.WaitAsync();
            return new SemaphoreSlimLocker(Semaphore);
        }

        public async Task<IDisposable> WaitAsync(TimeSpan timeout)
        {
            var locked = await Semaphore.WaitAsync(timeout);
            // On timeout no count was taken, so the exception is thrown before any releaser is
            // created.
            if (!locked)
                throw new TimeoutException();
            return new SemaphoreSlimLocker(Semaphore);
        }

        internal class SemaphoreSlimLocker : IDisposable
        {
            private SemaphoreSlim Semaphore { get; set; }

            public SemaphoreSlimLocker(SemaphoreSlim semaphore)
            {
                this.Semaphore = semaphore;
            }

            /// <summary>
            /// Each Dispose releases one count, so each returned object must be disposed exactly
            /// once.
            /// </summary>
            void IDisposable.Dispose()
            {
                this.Semaphore.Release();
            }
        }
    }
}
