/*
 * Managed layout of the shell's SHELLEXECUTEINFO for ShellExecuteEx. As a class it is marshalled
 * by reference, and the fields keep the Win32 order.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivaVia.Windows.Utility
{
    /// <summary>
    /// The shell's SHELLEXECUTEINFO; a class, so ShellExecuteEx gets it by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class SHELLEXECUTEINFO
    {
        /// <summary>
        /// Must be set to Marshal.SizeOf of this class before the call.
        /// </summary>
        public int cbSize;
        public int fMask;
        public IntPtr hwnd;
        public string lpVerb;
        public string lpFile;
        public string lpParameters;
        public string lpDirectory;
        public int nShow;
        public IntPtr hInstApp;
        public IntPtr lpIDList;
        public string lpClass;
        public IntPtr hkeyClass;
        public int dwHotKey;
        public IntPtr hIcon;
        /// <summary>
        /// Filled by the call on return, not read by it.
        /// </summary>
        public IntPtr hProcess;
    }
}
