using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PrivaVia.Windows.ProcessUtility
{
    /// <summary>
    /// Handle helpers for handing a named pipe to a child process; Windows only.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Opens the client end of the local named pipe.
        /// </summary>
        public static SafeFileHandle OpenNamedPipeHandle(string pipeName)
        {
            const uint GENERIC_READ = 0x80000000, GENERIC_WRITE = 0x40000000, OPEN_EXISTING = 3, FILE_FLAG_OVERLAPPED = 0x40000000;
            var handle = CreateFile(@"\\.\pipe\" + pipeName, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new Win32Exception();
            return handle;
        }

        /// <summary>
        /// Duplicates a handle of this process into the target process and returns its value there.
        /// </summary>
        public static IntPtr DuplicateHandle(SafeHandle handle, IntPtr targetProcess)
        {
            const uint DUPLICATE_SAME_ACCESS = 2;
            if (!DuplicateHandle(GetCurrentProcess(), handle, targetProcess, out var target, 0, false, DUPLICATE_SAME_ACCESS))
                throw new Win32Exception();
            return target;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, SafeHandle hSourceHandle, IntPtr hTargetProcessHandle, out IntPtr lpTargetHandle, uint dwDesiredAccess, bool bInheritHandle, uint dwOptions);
    }
}
