/*
 * Reports free system memory from the "Memory / Available Bytes" performance counter and a
 * process's working set, in bytes or whole megabytes. The constructor tries to open the counter;
 * if it fails with one of the caught exceptions, the field stays null and both available-memory
 * properties return -1. Disposing, explicitly or from the finalizer, closes the counter and has
 * the same effect. The consumed-memory methods read the process directly and never use the
 * counter.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using PrivaVia.Log;

namespace PrivaVia.Windows.Utility
{
    public class MemoryUtil : IDisposable
    {
        static ILog Logger = LogManager.GetLogger(typeof(MemoryUtil));
        PerformanceCounter pcAvailableMemoryBytes = null;
        object disposeLock = new object();

        public MemoryUtil()
        {
            try
            {
                // Each catch below only logs, so construction still succeeds; any other exception
                // type propagates to the caller.
                pcAvailableMemoryBytes = new PerformanceCounter("Memory", "Available Bytes");
            }
            catch (InvalidOperationException ioex)
            {
                Logger.Error("Performance counter not available", ioex);
            }
            catch (Win32Exception win32ex)
            {
                Logger.Error("Win32 error when accessing performance counter", win32ex);
            }
            catch (PlatformNotSupportedException platformNotSupportedEx)
            {
                Logger.Error("Performance counters not supported on platform. Should not occur on Windows 2000+", platformNotSupportedEx);
            }
            catch (UnauthorizedAccessException unauthEx)
            {
                Logger.Error("Could not access performance counter. (Need PerformanceCounterPermission)", unauthEx);
            }
        }

        /// <summary>
        /// Returns number of megabytes of currently available memory. Returns -1 if counter was not properly initialized.
        /// </summary>
        public long AvailableMemoryMB
        {
            get
            {
                if (pcAvailableMemoryBytes == null) return -1;
                // Integer division truncates, e.g. 1,610,612,735 bytes gives 1535, not 1536.
                return pcAvailableMemoryBytes.RawValue / (1024 * 1024);
            }
        }

        /// <summary>
        /// Returns number of bytes of currently available memory. Returns -1 if counter was not properly initialized.
        /// </summary>
        public long AvailableMemoryBytes
        {
            get
            {
                if (pcAvailableMemoryBytes == null) return -1;
                return pcAvailableMemoryBytes.RawValue;
            }
        }

        public long getConsumedMemoryMB()
        {
            Process proc = Process.GetCurrentProcess();
            return getConsumedMemoryMB(proc);
        }

        public long getConsumedMemoryMB(Process p)
        {
            if (p == null) return -1;
            // Uses the same truncating division as the available-memory property, applied to the
            // process's working set.
            return p.WorkingSet64 / (1024 * 1024);
        }

        public long getConsumedMemoryBytes()
        {
            Process proc = Process.GetCurrentProcess();
            return getConsumedMemoryBytes(proc);
        }

        public long getConsumedMemoryBytes(Process p)
        {
            if (p == null) return -1;
            return p.WorkingSet64;
        }

        ~MemoryUtil()
        {
            // Dispose(bool) ignores the flag, so this path closes the counter the same way an
            // explicit Dispose does.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The lock and the null reset make the counter close only once, even if Dispose is
            // called repeatedly or concurrently.
            lock (disposeLock)
            {
                if (pcAvailableMemoryBytes != null)
                {
                    pcAvailableMemoryBytes.Close();
                    pcAvailableMemoryBytes = null;
                }
            }
        }
    }
}
