using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PrivaVia.Windows.WinApi
{
    /// <summary>
    /// Wraps Kernel32 calls; the current-process pseudo handle is read once at type initialization
    /// and reused.
    /// </summary>
    public class CheckedNativeMethods
    {
        [DllImport("Kernel32.dll", EntryPoint = "GetCurrentProcess")]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr _GetCurrentProcess();

        [DllImport("Kernel32.dll", ExactSpelling = true)]
        public static extern Int32 GetCurrentProcessId();

        // Stored value for GetCurrentProcess
        private static IntPtr currentProcessHandle = _GetCurrentProcess();

        // The win32 call GetCurrentProcess has the return type HANDLE.
        // Internally it is defined as #define GetCurrentProcess() ((HANDLE)(LONG_PTR)-1)
        public static IntPtr GetCurrentProcess()
        {
            // The pseudo handle is the same constant on every call, so the cached value stays
            // correct and never needs closing.
            return currentProcessHandle;
        }
    }
}
