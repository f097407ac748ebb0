/*
 * Owns a user32 desktop handle and closes it with CloseDesktop when released; the values 0 and -1
 * count as invalid and are never released.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PrivaVia.Windows.ProcessUtility
{
    /// <summary>
    /// A Windows desktop handle (user32), closed with CloseDesktop.
    /// </summary>
    public sealed class SafeDesktopHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeDesktopHandle() : base(true)
        {
        }

        /// <summary>
        /// With ownsHandle false, ReleaseHandle is not run, so the handle stays open.
        /// </summary>
        public SafeDesktopHandle(IntPtr handle, bool ownsHandle) : base(ownsHandle)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle() => CloseDesktop(handle);

        [DllImport("user32.dll")]
        static extern bool CloseDesktop(IntPtr hDesktop);
    }
}
