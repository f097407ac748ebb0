using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Security;

namespace PrivaVia.Windows.WinApi
{
    [SuppressUnmanagedCodeSecurity,
       HostProtection(SecurityAction.LinkDemand, MayLeakOnAbort = true)]
    public sealed class SafeLocalMemHandle : SafeReallocatableBuffer<SafeLocalMemHandle>
    {
        public SafeLocalMemHandle() : base( true )
        {}

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public SafeLocalMemHandle(IntPtr existingHandle, bool ownsHandle) : base(ownsHandle)
        {
            this.SetHandle(existingHandle);
        }
        
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public SafeLocalMemHandle(UInt64 cb) : base(true)
        {
            IntPtr invalidHandle = IntPtr.Zero;
            // CER guarantees:
            // - buffer in handle field gets freed if ReleaseHandle is called
            // - ReleaseHandle will eventually run if this code gets interrupted in between
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                // The checked cast throws OverflowException for cb above long.MaxValue instead of
                // wrapping to a negative size.
                invalidHandle = Marshal.AllocHGlobal(new IntPtr(checked((long)cb)));
            }
            finally
            {
                // Set inside finally so an interruption right after allocation cannot leave the
                // block unowned; zero stays the invalid value.
                if (invalidHandle != IntPtr.Zero)
                    SetHandle(invalidHandle);
            }
            // Reached only after allocation succeeds, so the recorded size always matches a real
            // block.
            Initialize(cb);
        }

        /// <summary>
        /// Resizes the memory block referenced by this instance.
        /// </summary>
        protected override IntPtr ReAllocateCore(IntPtr orgHandle, UInt64 newSize)
        {
            // AllocHGlobal memory comes from LocalAlloc, so LocalReAlloc fits it; LMEM_MOVEABLE
            // lets the block move, and zero means failure with the old block untouched.
            return UncheckedNativeMethods.LocalReAlloc(orgHandle, new UIntPtr( newSize ), UncheckedNativeMethods.LMEM_MOVEABLE);
        }

        /// <summary>
        /// Releases the local buffer.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            // LocalFree returns null on success, so only zero counts as released.
            return UncheckedNativeMethods.LocalFree(base.handle) == IntPtr.Zero;
        }
    }
}
