/*
 * Declares kernel32 functions that return their raw result with no checks. SetLastError keeps the
 * error for Marshal.GetLastWin32Error, and SuppressUnmanagedCodeSecurity skips the security stack
 * walk on each call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace PrivaVia.Windows.WinApi
{
    /// <summary>
    /// Kernel32 calls that only return their result; the caller checks it and reads the last Win32
    /// error.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class UncheckedNativeMethods
    {
        public const int DUPLICATE_SAME_ACCESS = 0x00000002;
        public const uint LMEM_MOVEABLE = 0x0002;

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// HandleRef keeps the object that owns each process handle alive until the call returns.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool DuplicateHandle(HandleRef hSourceProcessHandle, SafeHandle hSourceHandle, HandleRef hTargetProcessHandle,
            out SafeWaitHandle lpTargetHandle, int dwDesiredAccess, bool bInheritHandle, int dwOptions);

        /// <summary>
        /// A zero result means failure; the original block stays allocated and must still be freed.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr LocalReAlloc(IntPtr hMem, UIntPtr uBytes, uint uFlags);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr LocalFree(IntPtr hMem);
    }
}
