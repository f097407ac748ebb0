using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Microsoft.Win32.SafeHandles;


namespace PrivaVia.Windows.WinApi
{
    // You can't readily seperate the x-platform implementation and win32 implementation because
    // the ctor will modify the behavior of this implementation. However specific native code
    // is encapsulated in documented abstract members.

    // Disallows concurrent re-allocation on different threaded concurrently. Concurrent reads are implicitly allowed,
    // however they will absorb side effects from ReAlloc. Synchronization is left to the caller.

    // This specifically uses subclassing in lieu of base and closed generics so that the Close override gets called at
    // the correct time.
    public abstract class SafeReallocatableBufferBase<TDescendant> : SafeBuffer
        where TDescendant : SafeReallocatableBuffer<TDescendant>, new()
    {
        /// <summary>
        /// Initial to InitReAlloc to ReAllocating comes from ReAlloc; Released means a plain free
        /// won.
        /// </summary>
        private enum BufferState
        {
            Initial,
            InitReAlloc,
            ReAllocating,
            Released,
        }

        ulong reAllocSize = 0;
        int state = (int)BufferState.Initial;
        TDescendant reAllocatedBuffer = null;
        /// <summary>
        /// Set by ReleaseHandle once a reallocation has finished or failed, which may happen on
        /// another thread.
        /// </summary>
        AutoResetEvent releaseEvent = new AutoResetEvent(false);
        Exception reAllocateException = null;

        protected abstract IntPtr ReAllocateCore(IntPtr orgHandle, UInt64 newSize);
        
        // Similarly to SafeHandle, prep methods.
        static SafeReallocatableBufferBase()
        {
            // The descendant must declare both methods itself with these exact signatures;
            // otherwise GetMethod returns null and type initialization fails.
            var reAllocMethod = typeof(TDescendant).GetMethod("ReAllocateCore", BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.DeclaredOnly, null, new Type[]{typeof(IntPtr), typeof(UInt64)}, null).MethodHandle;
            var releaseHMehtod = typeof(TDescendant).GetMethod("ReleaseHandle", BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.DeclaredOnly, null, new Type[0], null).MethodHandle;

            RuntimeHelpers.PrepareMethod(reAllocMethod);
            RuntimeHelpers.PrepareMethod(releaseHMehtod);
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        internal SafeReallocatableBufferBase(bool ownsHandle) : base(ownsHandle)
        {}
        
        // Returns a new buffer that owns the reallocated memory; this instance is closed afterwards.
        public TDescendant ReAlloc(UInt64 newSize)
        {
            // On 32-bit the size must fit below 0xffffffff, so 4294967295 is rejected; on 64-bit
            // only ulong.MaxValue is.
            if (IntPtr.Size == 4 && newSize >= 0xffffffff
                || IntPtr.Size == 8 && newSize == 0xffffffffffffffff)
                throw new ArgumentOutOfRangeException("newSize");

            if (this.IsInvalid)
                throw new InvalidOperationException("Cannot reallocate an invalid buffer.");
            
            // Only one caller can leave Initial, so concurrent ReAlloc calls fail here.
            var currentState = (BufferState)Interlocked.CompareExchange( ref state, (int)BufferState.InitReAlloc, (int)BufferState.Initial );
            if (currentState != BufferState.Initial || this.IsClosed)
                throw new InvalidOperationException("The handle is closed or another reallocation is in progress.");

            reAllocSize = newSize;
            // Created before entering ReAllocating so ReleaseHandle always finds a target buffer.
            reAllocatedBuffer = new TDescendant();
            // A concurrent release may already have moved the state away from InitReAlloc; then
            // this buffer is freed, not reallocated.
            currentState = (BufferState)Interlocked.CompareExchange( ref state, (int)BufferState.ReAllocating, (int)BufferState.InitReAlloc );
            if (currentState != BufferState.InitReAlloc || this.IsClosed)
                throw new InvalidOperationException("The handle is closed or another reallocation is in progress.");
            
            // The reallocation runs inside ReleaseHandle; if other references are held, it runs
            // only when the last one is released.
            Close();
            
            // Blocks until ReleaseHandle reports; a plain free never sets the event.
            releaseEvent.WaitOne();
            if (reAllocateException != null)
                ExceptionDispatchInfo.Capture(reAllocateException).Throw();
            
            // The worker thread is finished with this object at this point;
            return reAllocatedBuffer;
        }

        // ReleaseHandle either performs the pending reallocation (state ReAllocating) or frees the buffer.
        [SecurityCritical]
        protected sealed override bool ReleaseHandle()
        {
            try
            {
                // A release seen mid-setup performs the reallocation only if ReAlloc has reached
                // ReAllocating by now; otherwise it frees, and ReAlloc throws on IsClosed.
                var lastObservedState = (BufferState)Interlocked.CompareExchange( ref state, (int)BufferState.Released, (int)BufferState.Initial );
                if (lastObservedState == BufferState.InitReAlloc)
                    lastObservedState = (BufferState)Interlocked.CompareExchange( ref state, (int)BufferState.Released, (int)BufferState.ReAllocating);

                if (lastObservedState == BufferState.ReAllocating)
                {
                    try
                    {
                        var newMemHandle = ReAllocateCore(this.handle, reAllocSize);
                        // On failure the original block is still held and is freed in the catch.
                        if (newMemHandle == IntPtr.Zero)
                            throw new OutOfMemoryException("Reallocation failed.");

                        reAllocatedBuffer.SetHandle( newMemHandle );
                        reAllocatedBuffer.Initialize( reAllocSize );
                        // Signalled only after the new buffer is complete, so the waiting caller
                        // never sees it half set up.
                        releaseEvent.Set();
                        // The old pointer now belongs to the new buffer, so nothing is freed here.
                        return true;
                    }
                    catch( Exception e )
                    {
                        // exception will be thrown on the otherside.
                        reAllocateException = e;
                        // Cleared so the caller can never get a buffer with no memory.
                        reAllocatedBuffer = null;
                        releaseEvent.Set();
                        return ((TDescendant)(object)this).CallReleaseHandle();
                    }
                }
                else
                    return ((TDescendant)(object)this).CallReleaseHandle();
            }
            catch
            {
                // No exception may leave ReleaseHandle; false reports a failed release.
                return false;
            }
        }
    }

}
