using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Windows.WinApi
{
    public class CProcessWaitHandle : WaitHandle
    {
        public CProcessWaitHandle(CSafeProcessHandle processHandle) : base()
        {
            // Elsewhere than on Windows the runtime waits on its own process handle as it is; the
            // caller's process object keeps it open.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                SafeWaitHandle = new SafeWaitHandle(processHandle.DangerousGetHandle(), false);
                return;
            }

            var ok = false;

            SafeWaitHandle dupHandle;
            // Duplicates the process handle within this process, so the wait handle owns its own
            // copy and disposing it never closes the caller's CSafeProcessHandle.
            ok = UncheckedNativeMethods.DuplicateHandle(
                    new HandleRef(this, CheckedNativeMethods.GetCurrentProcess()),
                    processHandle,
                    new HandleRef(this, CheckedNativeMethods.GetCurrentProcess()),
                    out dupHandle,
                    0,
                    false,
                    UncheckedNativeMethods.DUPLICATE_SAME_ACCESS);
            if (!ok)
            {
                // SafeWaitHandle is left unset when this throws.
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            // GetCurrentProcess() does not need to be CloseHandled. It returns a pseudo handle.
            SafeWaitHandle = dupHandle;
        }
    }
}
