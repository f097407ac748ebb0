/*
 * Wraps access token handles and closes the ones it owns with CloseHandle on release.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace PrivaVia.Windows.WinApi
{
    #region SafeTokenHandle
    //
    // SafeTokenHandle - used as the safe handle wrapper around access token win32 handles.
    //
    public sealed class SafeTokenHandle : SafeWinApiHandle
    {
        /// <summary>
        /// The private parameterless constructor lets P/Invoke marshaling create the wrapper for a
        /// returned token handle.
        /// </summary>
        private SafeTokenHandle() : base(true)
        {
        }

        /// <summary>
        /// With ownsHandle set to false, this wrapper never closes the handle.
        /// </summary>
        public SafeTokenHandle(IntPtr existingHandle, bool ownsHandle) : base(ownsHandle)
        {
            this.SetHandle(existingHandle);
        }

        protected override bool ReleaseHandle()
        {
            return UncheckedNativeMethods.CloseHandle(handle);
        }
    }
    #endregion
}
