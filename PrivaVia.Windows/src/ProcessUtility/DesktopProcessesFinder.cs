/*
 * Collects the IDs of processes that own windows on the given desktop by enumerating its windows
 * through user32, then wraps each one in a ProcessEx. The window callback only gathers IDs, and
 * processes are looked up after enumeration ends; fDesktopCanBeUsed carries the result of
 * EnumDesktopWindows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace PrivaVia.Windows.ProcessUtility
{
    /// <summary>
    /// Finds the processes that own windows on a Windows desktop; Windows only.
    /// </summary>
    public static class DesktopProcessesFinder
    {
        /// <summary>
        /// fDesktopCanBeUsed is false when the desktop's windows cannot be enumerated.
        /// </summary>
        public static IEnumerable<ProcessEx> GetAllProcessesUsingDesktop(SafeDesktopHandle desktop, out bool fDesktopCanBeUsed)
        {
            // A set, so a process owning many windows is listed once.
            var pids = new HashSet<int>();
            fDesktopCanBeUsed = EnumDesktopWindows(desktop, (hWnd, _) =>
            {
                GetWindowThreadProcessId(hWnd, out var pid);
                pids.Add(pid);
                // Returning true keeps enumeration going over every window.
                return true;
            }, IntPtr.Zero);

            var result = new List<ProcessEx>();
            foreach (var pid in pids)
            {
                try { result.Add(new ProcessEx(Process.GetProcessById(pid))); }
                catch (ArgumentException) { } // exited meanwhile
            }
            return result;
        }

        /// <summary>
        /// Matches the user32 callback, where returning false stops the enumeration early.
        /// </summary>
        delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool EnumDesktopWindows(SafeDesktopHandle hDesktop, EnumWindowsProc lpfn, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);
    }
}
