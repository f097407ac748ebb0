/*
 * Owns a cryptographic message handle and closes it with CryptMsgClose when released.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PrivaVia.Windows.WinApi
{
    internal sealed class SafeCryptMsgHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgClose(IntPtr handle);

        /// <summary>
        /// The private parameterless constructor lets P/Invoke marshaling create the wrapper for a
        /// handle returned by a native call.
        /// </summary>
        private SafeCryptMsgHandle() : base(true) { }

        protected override bool ReleaseHandle()
        {
            return CryptMsgClose(handle);
        }
    }
}
