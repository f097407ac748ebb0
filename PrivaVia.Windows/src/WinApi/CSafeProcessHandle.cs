using System;

namespace PrivaVia.Windows.WinApi
{
    /// <summary>
    /// A process handle, closed with CloseHandle when owned.
    /// </summary>
    public sealed class CSafeProcessHandle : SafeWinApiHandle
    {
        public CSafeProcessHandle(IntPtr existingHandle, bool ownsHandle) : base(ownsHandle)
        {
            SetHandle(existingHandle);
        }
    }
}
