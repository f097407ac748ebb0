/*
 * Sits between the reallocation base and the concrete buffers. Each descendant supplies the real
 * free in its own ReleaseHandle, and the base reaches it through CallReleaseHandle.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Microsoft.Win32.SafeHandles;


namespace PrivaVia.Windows.WinApi
{
    public abstract class SafeReallocatableBuffer<TDescendant> : SafeReallocatableBufferBase<TDescendant>
        where TDescendant : SafeReallocatableBuffer<TDescendant>, new()
    {
        /// <summary>
        /// The base seals SafeHandle's ReleaseHandle, so this separate abstract method carries the
        /// actual free for each descendant.
        /// </summary>
        protected abstract bool ReleaseHandle();
        protected SafeReallocatableBuffer(bool ownsHandle) : base( ownsHandle )
        {}

        internal bool CallReleaseHandle()
        {
            return ReleaseHandle();
        }
    }
}
