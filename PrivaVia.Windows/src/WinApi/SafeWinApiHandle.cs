using Microsoft.Win32.SafeHandles;


namespace PrivaVia.Windows.WinApi
{
    #region SafeHandles
    /// <summary>
    /// A SafeHandle whose handle is released by calling CloseHandle.
    /// </summary>
    public abstract class SafeWinApiHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ownsHandle">Specifies whether or not the handle is owned by this instance.</param>
        public SafeWinApiHandle(bool ownsHandle) : base(ownsHandle)
        { }
        #endregion

        /// <summary>
        /// Calls CloseHandle on the contained handle.
        /// </summary>
        /// <returns>true on success, false on failure.</returns>
        protected override bool ReleaseHandle()
        {
            // Zero and -1 count as invalid and never reach here, so the current-process pseudo
            // handle is never closed through this class.
            return UncheckedNativeMethods.CloseHandle(handle);
        }
    }
    #endregion
}
