/*
 * Reads a process's memory figures with psapi's GetProcessMemoryInfo. Failures are raised as
 * Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PrivaVia.Windows.WinApi.Performance
{
    /// <summary>
    /// A process's memory figures from psapi's GetProcessMemoryInfo (Windows only).
    /// </summary>
    public static class MemoryPerformanceCounters
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_MEMORY_COUNTERS
        {
            /// <summary>
            /// Set through the size argument of the call.
            /// </summary>
            public uint cb;
            public uint PageFaultCount;
            /// <summary>
            /// The size fields are UIntPtr, because their width follows the process's bitness (4 or
            /// 8 bytes).
            /// </summary>
            public UIntPtr PeakWorkingSetSize;
            public UIntPtr WorkingSetSize;
            public UIntPtr QuotaPeakPagedPoolUsage;
            public UIntPtr QuotaPagedPoolUsage;
            public UIntPtr QuotaPeakNonPagedPoolUsage;
            public UIntPtr QuotaNonPagedPoolUsage;
            public UIntPtr PagefileUsage;
            public UIntPtr PeakPagefileUsage;
        }

        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool GetProcessMemoryInfo(IntPtr hProcess, out PROCESS_MEMORY_COUNTERS counters, uint size);

        public static PROCESS_MEMORY_COUNTERS GetProcessMemoryInfo(Process process)
        {
            var size = (uint)Marshal.SizeOf(typeof(PROCESS_MEMORY_COUNTERS));
            // process.Handle must allow querying the process. A false result throws a
            // Win32Exception that carries the last error.
            if (!GetProcessMemoryInfo(process.Handle, out var counters, size))
                throw new Win32Exception();
            return counters;
        }
    }
}
