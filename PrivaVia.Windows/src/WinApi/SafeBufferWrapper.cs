/*
 * Wraps an existing native pointer as a non-owning SafeBuffer, optionally with a byte size so that
 * bounded reads and writes can be checked.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace PrivaVia.Windows.WinApi
{
    public class SafeBufferWrapper : SafeBuffer
    {
        public SafeBufferWrapper(IntPtr buffer)
            : base( false )
        {
            SetHandle( buffer );
        }

        public SafeBufferWrapper(IntPtr buffer, UInt64 size)
            : base(false)
        {
            SetHandle(buffer);
            // Setting the byte length here is what allows SafeBuffer reads and writes; the
            // one-argument constructor leaves it unset.
            Initialize(size);
        }

        protected override bool ReleaseHandle()
        {
            // Because the wrapper does not own its handle, release should never run, and the
            // assert flags it if it does.
            Trace.Assert(false);
            return false;
        }

    }
}
