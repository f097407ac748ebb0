/*
 * Returns a process's memory usage in one platform-neutral shape. On Windows it copies every
 * figure from the native counter query. On other platforms it fills only the figures that
 * System.Diagnostics.Process exposes, so PageFaultCount, QuotaPeakPagedPoolUsage and
 * QuotaPeakNonPagedPoolUsage stay at zero there.
 */
namespace PrivaVia.Windows.Performance
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    public class MemoryPerformanceCounters
    {        
        /// <summary>
        /// Holds all figures as long, whichever source filled them, so callers read one shape on
        /// every platform.
        /// </summary>
        public class ProcessMemoryCounters
        {
            public long PageFaultCount { get; set; }
            public long PeakWorkingSetSize { get; set; }
            public long WorkingSetSize;
            public long QuotaPeakPagedPoolUsage;
            public long QuotaPagedPoolUsage;
            public long QuotaPeakNonPagedPoolUsage;
            public long QuotaNonPagedPoolUsage;
            public long PagefileUsage;
            public long PeakPagefileUsage;
        }

        /// <summary>
        /// Returns the memory counters for the given process
        /// </summary>
        /// <param name="process">The process counters to retrieve.</param>
        /// <returns>The applicable performance counters.</returns>
        public static ProcessMemoryCounters GetProcessMemoryInfo(Process process)
        {
            // The platform is checked on each call, so the same caller gets the native figures on
            // Windows and the Process-based ones elsewhere.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Each native size is converted first to ulong and then to long, so the unsigned
                // native field fits the long members below.
                var counters = PrivaVia.Windows.WinApi.Performance.MemoryPerformanceCounters.GetProcessMemoryInfo(process);
                return new ProcessMemoryCounters
                {
                    PageFaultCount = counters.PageFaultCount,
                    PeakWorkingSetSize = (long)(ulong)counters.PeakWorkingSetSize,
                    WorkingSetSize = (long)(ulong)counters.WorkingSetSize,
                    QuotaPeakPagedPoolUsage = (long)(ulong)counters.QuotaPeakPagedPoolUsage,
                    QuotaPagedPoolUsage = (long)(ulong)counters.QuotaPagedPoolUsage,
                    QuotaPeakNonPagedPoolUsage = (long)(ulong)counters.QuotaPeakNonPagedPoolUsage,
                    QuotaNonPagedPoolUsage = (long)(ulong)counters.QuotaNonPagedPoolUsage,
                    PagefileUsage = (long)(ulong)counters.PagefileUsage,
                    PeakPagefileUsage = (long)(ulong)counters.PeakPagefileUsage
                };
            }
            else
            {
                // Maps Process properties onto the matching counter names, for example
                // NonpagedSystemMemorySize64 into QuotaNonPagedPoolUsage and PagedMemorySize64
                // into PagefileUsage; unset members keep their default of zero.
                return new ProcessMemoryCounters
                {
                    QuotaNonPagedPoolUsage = process.NonpagedSystemMemorySize64,
                    PagefileUsage = process.PagedMemorySize64,
                    QuotaPagedPoolUsage = process.PagedSystemMemorySize64,
                    PeakPagefileUsage = process.PeakPagedMemorySize64,
                    PeakWorkingSetSize = process.PeakWorkingSet64,
                    WorkingSetSize = process.WorkingSet64
                };
            }
        }
    }
}
