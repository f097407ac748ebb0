/*
 * Holds the parent-side record of one worker process in a pool: its id, process, pipe, desktop,
 * error, counters and pending file deletions. A 4-byte memory-mapped region named after SlaveId is
 * created in the constructor, and LastUpdatedTickCount reads an int from it, so another process
 * opening the same name can publish a tick count. State only moves forward, under a lock. Equality
 * and hashing depend on SlaveId alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Threading;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Windows.ProcessUtility;
using Microsoft.Win32.SafeHandles;

namespace PrivaVia.Pdf.Conversion
{
    internal class SlaveInfo : ISlaveInfo
    {
        internal const int RunningToKilledTransition = 2;

        private int _jobsProcessedCount;


        public Guid SlaveId { get; internal set; }
        public SlaveProcessPool Pool { get; }
        ISlaveProcessPool ISlaveInfo.Pool => Pool;
        public ProcessEx SlaveProcess { get; internal set; }

        internal NamedPipeServerStream IpcStream { get;  set; }

        public Exception Error { get; internal set; }

        public bool Is64Bit { get; internal set; }
        public SafeDesktopHandle Desktop { get; internal set; }

        public FileStream DesktopLockFile { get; internal set; }

        public Guid LastSentTaskId { get; internal set; }

        public DateTime LastActivityUtc { get; internal set; }

        internal MemoryMappedFile TickCountFile { get; private set; }
        internal SafeMemoryMappedViewHandle MemoryMappedViewHandle { get; private set; }

        internal unsafe int LastUpdatedTickCount
        {
            get
            {
                // A missing view yields 0 instead of an exception. The int at the region's start
                // is read directly, with no lock.
                var ptr = MemoryMappedViewHandle?.DangerousGetHandle() ?? IntPtr.Zero;
                if (ptr == IntPtr.Zero)
                    return 0;
                return *(int*) ptr;
            }
        }

        public int JobsProcessedCount
        {
            get { return _jobsProcessedCount; }
        }

        internal int IncrementJobsProcessedCount()
        {
            // Interlocked makes concurrent increments each count once and returns the new total,
            // e.g. 4 becomes 5 and 5 is returned.
            return Interlocked.Increment(ref _jobsProcessedCount);
        }

        private Stopwatch runningTimeCounter = new Stopwatch();

        public TimeSpan TotalRunningTime
        {
            get { return runningTimeCounter.Elapsed; }
        }

        private object stateLock = new object();

        private SlaveState _state;

        public SlaveState State
        {
            get { return _state; }
        }

        /// <summary>
        /// Returns newState minus the current state, computed before any change, and stores
        /// newState only when it is higher. With the current state at 3, asking for 5 returns 2 and
        /// moves to 5. Asking for 2 returns -1, and asking for 3 returns 0; both leave the state
        /// unchanged.
        /// </summary>
        internal int TransitionState(SlaveState newState)
        {
            int stateDelta;
            lock (stateLock)
            {
                // This holds only when the request moves the state upward. The state never drops
                // back below Running, so the stopwatch starts at most once and keeps running.
                if (_state < SlaveState.Running && newState >= SlaveState.Running) // begining of running time
                {
                    runningTimeCounter.Start();
                }

                stateDelta = newState - State;
                if (newState <= _state)
                {
                    return stateDelta;
                }

                _state = newState;
            }

            return stateDelta;
        }

        private int _restarted;

        public bool Restarted
        {
            get { return _restarted == 1; }
        }

        internal bool MarkRestarted()
        {
            // Only the first caller sees 0 and gets true. Every later call returns false and
            // leaves the flag at 1.
            return Interlocked.CompareExchange(ref _restarted, 1, 0) == 0;
        }

        public HashSet<string> FilesForDeletion { get; } = new HashSet<string>();

        internal SlaveInfo(SlaveProcessPool pool)
        {
            if (pool == null)
                throw new ArgumentNullException("pool");
            this.SlaveId = Guid.NewGuid();
            this.Pool = pool;
            // The mapping is named after SlaveId so a worker can open the same 4-byte region by
            // name; CreateNew throws if that name already exists.
            // Elsewhere than on Windows a named mapping is not shared between processes, so the
            // region is a file in the temp folder named after SlaveId.
            this.TickCountFile = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? MemoryMappedFile.CreateNew(SlaveId.ToString(), sizeof(uint))
                : MemoryMappedFile.CreateFromFile(Path.Combine(Path.GetTempPath(), SlaveId.ToString()), FileMode.CreateNew, null, sizeof(uint));
            // The view spans the whole 4-byte region, so the int pointer read in
            // LastUpdatedTickCount stays inside it.
            this.MemoryMappedViewHandle = TickCountFile.CreateViewAccessor().SafeMemoryMappedViewHandle;
            LastActivityUtc = DateTime.UtcNow;
        }

        public override bool Equals(object obj)
        {
            // Two records for the same SlaveId compare equal even if their other properties
            // differ.
            return obj is SlaveInfo && ((SlaveInfo) obj).SlaveId == SlaveId;
        }

        public override int GetHashCode()
        {
            return SlaveId.GetHashCode();
        }
    }
}
