/*
 * Owning thread handle that its base closes with CloseHandle; the handle value is filled in once
 * after construction.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Diagnostics;

namespace PrivaVia.Windows.WinApi
{
    public sealed class SafeThreadHandle : SafeWinApiHandle
    {
        internal SafeThreadHandle() : base(true)
        {
        }

        internal void InitialSetHandle(IntPtr h)
        {
            // Asserts in debug builds that no valid handle was set before.
            Debug.Assert(IsInvalid, "Safe handle should only be set once");
            base.SetHandle(h);
        }
    }

}
