/*
 * Owns a certificate store handle and closes it with CertCloseStore on release; zero and minus one
 * count as invalid, so those values are never closed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PrivaVia.Windows.WinApi
{
    internal sealed class SafeCertStoreHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertCloseStore(
            IntPtr hCertStore,
            uint dwFlags);

        public SafeCertStoreHandle() : base(true) { }

        protected override bool ReleaseHandle()
        {
            // A flags value of 0 asks for a plain close with no forced freeing of contexts still
            // in use.
            return CertCloseStore(handle, 0);
        }
    }
}
