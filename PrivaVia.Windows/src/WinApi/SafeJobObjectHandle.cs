/*
 * Wraps an existing job object handle; when it owns the handle, release closes it with
 * CloseHandle, and zero or minus one are treated as invalid.
 */
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace PrivaVia.Windows.WinApi
{
    public sealed class SafeJobObjectHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeJobObjectHandle(System.IntPtr existingHandle, bool ownsHandle) : base(ownsHandle)
        {
            this.SetHandle(existingHandle);
        }

        protected override bool ReleaseHandle()
        {
            return UncheckedNativeMethods.CloseHandle(handle);
        }
    }
}
