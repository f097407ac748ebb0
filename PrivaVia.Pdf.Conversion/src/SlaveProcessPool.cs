/*
 * Runs a pool of external worker processes and dispatches queued conversion tasks to them one by
 * one. Callers enqueue SlaveTask objects and NotifyTaskReady wakes a thread-pool wait, which
 * dequeues a task and pops a ready slave from a LIFO stack (waiting on slaveReadyNotify if there
 * is none). It then sends the command over that slave's IPC stream and re-arms itself for the next
 * task. Completion, timeout and failure paths each try to remove the task from runningTasks, and
 * only the one that succeeds reports the result. After a normal completion the slave waits in
 * cleaningUpAfterTasks until it reports ready and is pushed back on the stack. initLock is taken
 * for writing by StartPool and StopPool and for reading by dispatch and slave startup, so changes
 * to IsRunning never interleave with them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Runtime.InteropServices;
using PrivaVia.Collections;
using PrivaVia.Collections.Dictionary;
using PrivaVia.Log;
using PrivaVia.Pdf.Common;
using PrivaVia.Pdf.Common.Configuration;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Windows.WinApi;

namespace PrivaVia.Pdf.Conversion
{
    internal class SlaveProcessPool : ISlaveProcessPool, IDisposable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SlaveProcessPool));

        /// <summary>
        /// Queue whose Count can be checked and acted on atomically by EnqueueIfEmpty, which
        /// ConcurrentQueue alone cannot offer.
        /// </summary>
        private class CountedConcurrentQueue<T>
        {
            private ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
            /// <summary>
            /// Enqueue and TryDequeue take the read side and may run concurrently, relying on
            /// ConcurrentQueue and Interlocked. EnqueueIfEmpty takes the write side, so no other
            /// operation runs while it checks and changes count.
            /// </summary>
            private ReaderWriterLockSlim rwl = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
            private int count;
            public int Count => count;

            /// <summary>
            /// count is raised before the item is added and lowered only after an item is removed,
            /// so Count never falls below the number of items actually queued.
            /// </summary>
            public void Enqueue(T item)
            {
                rwl.EnterReadLock();
                try
                {
                    Interlocked.Increment(ref count);
                    queue.Enqueue(item);
                }
                finally
                {
                    rwl.ExitReadLock();
                }
            }

            /// <summary>
            /// Adds the item only when nothing is queued; returns false otherwise. Because all
            /// other operations are excluded by the write lock, plain ++ is enough here.
            /// </summary>
            public bool EnqueueIfEmpty(T item)
            {
                rwl.EnterWriteLock();
                try
                {
                    if (count > 0)
                        return false;
                    count++;
                    queue.Enqueue(item);
                    return true;
                }
                finally
                {
                    rwl.ExitWriteLock();
                }
            }

            /// <summary>
            /// Leaves count unchanged when the queue is empty, so a failed dequeue cannot push it
            /// below zero.
            /// </summary>
            public bool TryDequeue(out T item)
            {
                rwl.EnterReadLock();
                try
                {
                    if (!queue.TryDequeue(out item))
                        return false;
                    Interlocked.Decrement(ref count);
                    return true;
                }
                finally
                {
                    rwl.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Read-only ISlaveInfo view over RunningSlaves, built once in the constructor, so callers
        /// through the interface see live contents but cannot change them.
        /// </summary>
        IDictionary<Guid, ISlaveInfo> _runningSlavesView;

        bool _is64Bit = false;
        int _processCount = 0;
        bool _desktopIsolation = false;
        int _maxWorkingSetSize = 0;

        #region runtime control

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Every slave that has been started and not yet removed by RemoveAndCleanupSlave; RunSlave
        /// adds to it before initialising the process.
        /// </summary>
        public ConcurrentDictionary<Guid, SlaveInfo> RunningSlaves { get; private set; }
        IDictionary<Guid, ISlaveInfo> ISlaveProcessPool.RunningSlaves => _runningSlavesView;

        public bool Is64Bit
        {
            get => _is64Bit;
            set { CheckNotRunning(); _is64Bit = value; }
        }

        public int ProcessCount
        {
            get => _processCount;
            set { CheckNotRunning(); _processCount = value; }
        }

        public bool DesktopIsolation
        {
            get => _desktopIsolation;
            set { CheckNotRunning(); _desktopIsolation = value; }
        }

        #region obsolete settings

        private ProcessPriorityClass _processPriority = ProcessPriorityClass.Normal;
        public ProcessPriorityClass ProcessPriority
        {
            get => _processPriority;
            set { CheckNotRunning(); _processPriority = value; }
        }

        public int MaxWorkingSetSize
        {
            get => _maxWorkingSetSize;
            set { CheckNotRunning(); _maxWorkingSetSize = value; }
        }

        #endregion

        public string Name { get; private set; }

        /// <summary>
        /// Returns TimeSpan.Zero when the task is not found by TryGetTask or has no stopwatch.
        /// </summary>
        public TimeSpan GetTaskRunningTime(Guid taskId)
        {
            return TryGetTask(taskId)?.Stopwatch?.Elapsed ?? TimeSpan.Zero;
        }

        /// <summary>
        /// Guards every configuration setter; the constructor sets them while IsRunning is still
        /// false, so that assignment always succeeds.
        /// </summary>
        void CheckNotRunning()
        {
            if (IsRunning)
                throw new InvalidOperationException("Cannot change configuration of a pool while its running.");
        }
        #endregion

        /// <summary>
        /// Stays null when the configuration is the default pool; otherwise holds the engine types
        /// listed in config.
        /// </summary>
        public HashSet<System.Type> HandledEngines { get; private set; }

        #region process management

        private SlaveProcessFinalizer _finalizer;
        /// <summary>
        /// Kills slave processes if the pool is finalized while still running. Deriving from
        /// CriticalFinalizerObject gives this finalizer the runtime's stronger guarantee of
        /// running.
        /// </summary>
        class SlaveProcessFinalizer : CriticalFinalizerObject
        {
            private SlaveProcessPool owner;

            public SlaveProcessFinalizer(SlaveProcessPool owner)
            {
                this.owner = owner;
            }

            [SecurityCritical]
            ~SlaveProcessFinalizer()
            {
                // Clearing IsRunning first makes RunSlave, EnqueueTask and the dispatch callbacks
                // stop acting on the pool while processes are being killed.
                if (!owner.IsRunning)
                    return;

                owner.IsRunning = false;
                foreach (var si in owner.RunningSlaves)
                {
                    try
                    {
                        si.Value.SlaveProcess.Kill();
                    }
                    catch
                    {
                        //ignore, was just a best try attempt to kill process
                    }
                }
            }
        }

        /// <summary>
        /// Holds the task being completed or timed out on the current async flow, so TryGetTask
        /// still finds it from inside its callbacks after it has left runningTasks.
        /// </summary>
        AsyncLocal<SlaveTask> currentCompletedTask = new AsyncLocal<SlaveTask>();
        /// <summary>
        /// Recursion is allowed because StartPool holds the write lock while calling RunSlave,
        /// which enters the read lock on the same thread.
        /// </summary>
        private ReaderWriterLockSlim initLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        
        /// <summary>
        /// Thread-pool waits are registered with executeOnlyOnce, so each callback must re-register
        /// itself to keep listening.
        /// </summary>
        private RegisteredWaitHandle taskReadyWait = null;
        private RegisteredWaitHandle slaveReadyWait = null;
        private RegisteredWaitHandle slaveIdleWait = null;
        private Timer stopInactiveSlavesTimer = null;
        /// <summary>
        /// Starts as DateTime.MinValue, so the first scale-up check never counts as recent.
        /// </summary>
        private DateTime lastScaledUpToMoreSlavesUtc;
        
        /// <summary>
        /// Set together by NotifyTaskReady; the first drives task dispatch, the second only the
        /// SlaveProcessIdle event, so resetting one does not affect the other.
        /// </summary>
        private ManualResetEvent _taskReadyNotify = new ManualResetEvent(false);
        private ManualResetEvent _taskReadyNotifyForIdle = new ManualResetEvent(false);
        private ManualResetEvent slaveReadyNotify = new ManualResetEvent(false);

        /// <summary>
        /// Tasks waiting for a slave; QueueLength reports its count.
        /// </summary>
        private CountedConcurrentQueue<SlaveTask> taskQueue = new CountedConcurrentQueue<SlaveTask>();
        private ConcurrentDictionary<Guid, SlaveTask> runningTasks = new ConcurrentDictionary<Guid, SlaveTask>();
        /// <summary>
        /// Keyed by slave id, holds the last completed task of each slave until that slave reports
        /// ready again or its cleanup timeout fires.
        /// </summary>
        private ConcurrentDictionary<Guid, SlaveTask> cleaningUpAfterTasks = new ConcurrentDictionary<Guid, SlaveTask>();
        /// <summary>
        /// Slaves ready for work; as a stack, the slave that became ready most recently is reused
        /// first.
        /// </summary>
        private ConcurrentStack<SlaveInfo> readyStack = new ConcurrentStack<SlaveInfo>();
        private object increaseNumberOfSlavesLock = new object();

        /// <summary>
        /// Raised from OnSlaveProcessIdle each time _taskReadyNotifyForIdle fires.
        /// </summary>
        public event Action SlaveProcessIdle = null;
        
        public int QueueLength => taskQueue.Count;

        public SlaveProcessPool(PdfSlavePoolElement config)
        {
            _finalizer = new SlaveProcessFinalizer(this);
            RunningSlaves = new ConcurrentDictionary<Guid, SlaveInfo>();
            _runningSlavesView = new ReadOnlyDictionary<Guid, SlaveInfo, ISlaveInfo>(RunningSlaves);
            Name = config.Name;
            Is64Bit = config.Is64Bit;
            DesktopIsolation = config.DesktopIsolation;
            ProcessCount = config.MaxProcesses;
            ProcessPriority = config.ProcessPriority;
            MaxWorkingSetSize = config.MaxWorkingSetSize;
            if (!config.IsDefault)
                HandledEngines = new HashSet<Type>(from e in config.Engines select e.Type);
        }

        /// <summary>
        /// Called when a slave signals readiness, both after startup and after cleaning up from a
        /// task; on success the slave is pushed on readyStack and any waiting dispatch is woken.
        /// </summary>
        internal void OnSlaveReady(SlaveInfo slave)
        {
            if (PdfConfiguration.MultiprocessingTrace)
                logger.DebugFormat("Slave {0} (pid {1}) is ready", slave.SlaveId, slave.TryGetPid());

            // A result of zero or less sends the slave back to the stack only if a cleanup entry
            // for it exists; otherwise the call ends here. Removing the entry also makes a later
            // TaskCleanupTimedOut for it a no-op.
            if (slave.TransitionState(SlaveState.Running) <= 0)
            {
                if (!cleaningUpAfterTasks.TryRemove(slave.SlaveId, out var task))
                {
                    //no upcoming task to handle
                    return;
                }

                try
                {
                    // Cancels the wait on process exit registered by TaskCompletedCore, so the
                    // cleanup timeout no longer fires for this slave.
                    if (task.TimeoutRegistration != null) task.TimeoutRegistration.Unregister(task.TimeoutRegistrationWaitHandle);
                }
                catch (Exception ex) 
                { 
                    logger.Warn("Failed unregistering cleanup timeout threadpool task.", ex); 
                }

                slave.IncrementJobsProcessedCount();

                try
                {
                    // A slave that fails the health check goes through SlaveError and is not
                    // pushed, so it receives no further tasks.
                    HealthChecking.CheckHealth(slave);
                }
                catch (Exception ex)
                {
                    SlaveError(slave, ex, handleIfExited: false);
                    return;
                }
            }
            
            readyStack.Push(slave);
            slaveReadyNotify.Set();
        }

        /// <summary>
        /// Serialised by increaseNumberOfSlavesLock so two concurrent callers cannot both see an
        /// empty pool and start two first slaves.
        /// </summary>
        private void StartNewSlaveMaybe(bool poolWasBusy)
        {
            lock (increaseNumberOfSlavesLock)
            {
                if (!RunningSlaves.Any())
                {
                    if (PdfConfiguration.MultiprocessingTrace)
                        logger.Debug("No running slaves in pool " + Name + ", about to start one");
                    // Starts the first slave synchronously; a null result means the pool stopped
                    // meanwhile, and the process is terminated.
                    var newSlave = RunSlave();
                    if (newSlave is null)
                    {
                        logger.Fatal("Pool process was shut down under initialization.");
                        Environment.FailFast("Pool process was shut down under initialization.");
                    }
                    lastScaledUpToMoreSlavesUtc = DateTime.UtcNow;
                    return;
                }

                // Scales up only when busy, below ProcessCount and outside the delay window. With
                // ProcessCount 4, 2 slaves running and the last scale-up 10 s ago against a 30 s
                // delay, no slave is started.
                if (poolWasBusy && AllowMoreSlaves && !RecentlyScaledUpToMoreSlaves)
                {
                    if (PdfConfiguration.MultiprocessingTrace)
                        logger.Debug($"Starting another process in pool {Name} because it was busy. Currently running {RunningSlaves.Count} slaves.");
                    RunSlave();
                    lastScaledUpToMoreSlavesUtc = DateTime.UtcNow;
                }
            }
        }


        bool AllowMoreSlaves => RunningSlaves.Count < ProcessCount;

        /// <summary>
        /// True while less than StartNewWorkerProcessDelay has passed since the last slave was
        /// started by StartNewSlaveMaybe.
        /// </summary>
        bool RecentlyScaledUpToMoreSlaves => DateTime.UtcNow - lastScaledUpToMoreSlavesUtc < PdfConfiguration.StartNewWorkerProcessDelay;

        internal void EnqueueTask(SlaveTask task)
        {
            if (!IsRunning)
                throw new InvalidOperationException("The pool isn't running or is shutting down");

            // Busy is measured before this task is added, so a task arriving at an empty queue
            // never triggers a scale-up beyond the first slave.
            if (PdfConfiguration.WorkerProcessStrategy == PdfConfiguration.WorkerProcessStrategyType.OnDemand)
                StartNewSlaveMaybe(taskQueue.Count > 0);

            taskQueue.Enqueue(task);

            if (PdfConfiguration.MultiprocessingTrace) logger.DebugFormat("Enqueued task {0} to pool {1}", task.Task, this.Name);
            NotifyTaskReady();
        }

        internal bool TryRunTaskImmediately(SlaveTask task)
        {
            if (!IsRunning)
                throw new InvalidOperationException("The pool isn't running or is shutting down");

            // Fails when anything is already queued; in that case the pool counts as busy below
            // and the caller gets false with nothing queued.
            bool enqueued = taskQueue.EnqueueIfEmpty(task);

            if (PdfConfiguration.WorkerProcessStrategy == PdfConfiguration.WorkerProcessStrategyType.OnDemand)
                StartNewSlaveMaybe(!enqueued);

            if (!enqueued)
                return false;

            if (PdfConfiguration.MultiprocessingTrace) logger.DebugFormat("Enqueued task {0} to pool {1}", task.Task, this.Name);
            NotifyTaskReady();
            return true;
        }

        /// <summary>
        /// Both events are set so dispatch and the idle notification each wake independently.
        /// </summary>
        private void NotifyTaskReady()
        {
            _taskReadyNotify.Set();
            _taskReadyNotifyForIdle.Set();
        }

        /// <summary>
        /// Returns null when the pool is not running or the slave cannot be initialised; it throws
        /// if initialisation throws. A failed slave is always removed from RunningSlaves again.
        /// </summary>
        private SlaveInfo RunSlave()
        {
            if (!IsRunning)
                return null;

            initLock.EnterReadLock();
            try
            {
                // Checked again under the read lock because StopPool may have cleared IsRunning
                // between the first check and acquiring the lock.
                if(!IsRunning)
                    return null;
                var newSlave = MultiProcessing.CreateSlaveProcess(this);
                if (PdfConfiguration.MultiprocessingTrace) logger.DebugFormat("About to start slave process {0}", newSlave.SlaveId);
                // AddOrUpdate with a throwing update factory works as an add that fails on a
                // duplicate id.
                RunningSlaves.AddOrUpdate(newSlave.SlaveId, newSlave, (slaveId, _) =>
                    throw new InvalidOperationException($"Duplicate slave id: {slaveId}")
                );
                try
                {
                    // The slave is already in RunningSlaves during InitSlave, so code reached from
                    // initialisation can find it there.
                    if (!MultiProcessing.InitSlave(this, newSlave))
                    {
                        RunningSlaves.TryRemove(newSlave.SlaveId, out var _);
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error($"Initializing slave {newSlave.SlaveId} failed", ex);
                    RunningSlaves.TryRemove(newSlave.SlaveId, out var _);
                    throw;
                }

                if (PdfConfiguration.MultiprocessingTrace) logger.DebugFormat("Slave process {0} initialized", newSlave.SlaveId);
                return newSlave;
            }
            finally
            {
                initLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Completes synchronously with false when the pool was already running, true once startup
        /// is done.
        /// </summary>
        public Task<bool> StartPool()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            initLock.EnterWriteLock();
            try
            {
                if (IsRunning)
                {
                    tcs.SetResult(false);
                    return tcs.Task;
                }

                IsRunning = true;

                if (PdfConfiguration.WorkerProcessStrategy == PdfConfiguration.WorkerProcessStrategyType.AlwaysRunning)
                {
                    // AlwaysRunning starts all ProcessCount slaves up front; a null slave means
                    // the pool stopped during startup, and the process is terminated.
                    for (int i = 0; i < ProcessCount; i++)
                    {
                        var newSlave = RunSlave();
                        if (newSlave == null)
                        {
                            logger.Fatal("Pool process was shut down under pool initialization.");
                            Environment.FailFast("Pool process was shut down under pool initialization.");
                        }
                    }
                }
                else
                {
                    // In OnDemand mode slaves are started by StartNewSlaveMaybe and stopped here
                    // once a minute after inactivity.
                    stopInactiveSlavesTimer = new Timer(_ => StopInactiveSlaves(), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
                }

                taskReadyWait = ThreadPool.UnsafeRegisterWaitForSingleObject(_taskReadyNotify, TaskReadyCallback, null, -1, true);
                slaveIdleWait = ThreadPool.UnsafeRegisterWaitForSingleObject(_taskReadyNotifyForIdle, (_, __) => OnSlaveProcessIdle(), null, -1, true);

                // Fires the dispatch chain once so tasks still in the queue are picked up.
                NotifyTaskReady();
            }
            finally
            {
                initLock.ExitWriteLock();
            }

            tcs.SetResult(true);
            return tcs.Task;
        }

        /// <summary>
        /// The returned task completes when every slave running at the time of the call has exited;
        /// the processes are asked to shut down before it returns.
        /// </summary>
        public Task StopPool()
        {
            initLock.EnterWriteLock();
            try
            {
                // Cleared under the write lock, so no dispatch callback or RunSlave call is midway
                // when it changes, and each later one returns early.
                IsRunning = false;

                taskReadyWait?.Unregister(_taskReadyNotify);
                slaveIdleWait?.Unregister(_taskReadyNotifyForIdle);
                
                stopInactiveSlavesTimer?.Dispose();

                var dummy = (SlaveInfo)null;
                // A copy is used for waiting so RemoveAndCleanupSlave on RunningSlaves does not
                // affect which exits are counted.
                var runningSlaves = new ConcurrentDictionary<Guid, SlaveInfo>(RunningSlaves);

                var tcs = new TaskCompletionSource<object>();
                foreach (var si in runningSlaves)
                {
                    var slaveId = si.Key;
                    // The handler is attached before HasExited is checked, so a process exiting in
                    // between is still removed by the handler; removing it twice is harmless.
                    si.Value.SlaveProcess.Exited += (s, e) =>
                    {
                        runningSlaves.TryRemove(slaveId, out dummy);
                        // only need to wait for the last process to finish
                        if (runningSlaves.IsEmpty)
                        {
                            tcs.TrySetResult(null);
                        }
                    };
                    //remove potential already exited process from wait queues
                    if (si.Value.SlaveProcess.HasExited)
                        runningSlaves.TryRemove(slaveId, out dummy);
                }

                // some or all processes have exited, try to finish the task
                if (runningSlaves.IsEmpty)
                    tcs.TrySetResult(null);


                // Only slaves not yet exited are asked to shut down; ShutdownSlave kills those
                // that do not exit within ShutdownTimeout.
                foreach (var si in runningSlaves)
                {
                    ShutdownSlave(si.Value);
                }
                return tcs.Task;
            }
            finally
            {
                initLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Called by the OnDemand timer; with WorkerInactiveTimespan of 10 minutes, a slave last
        /// active 12 minutes ago is shut down.
        /// </summary>
        private void StopInactiveSlaves()
        {
            var stoppedSlaves = RunningSlaves.Values.Where(s => DateTime.UtcNow - s.LastActivityUtc > PdfConfiguration.WorkerInactiveTimespan).ToList();
            if (stoppedSlaves.Any())
            {
                foreach (var slave in stoppedSlaves)
                {
                    if (PdfConfiguration.MultiprocessingTrace)  logger.Debug($"Stopping slave {slave.SlaveId} because it has been inactive for {PdfConfiguration.WorkerInactiveTimespan} or more");
                    ShutdownSlave(slave);
                }
            }
        }

        /// <summary>
        /// Resetting after the event runs means notifications arriving during the invocation are
        /// merged into this one; the wait is then re-armed for the next.
        /// </summary>
        private void OnSlaveProcessIdle()
        {
            SlaveProcessIdle?.Invoke();
            _taskReadyNotifyForIdle.Reset();
            slaveIdleWait = ThreadPool.UnsafeRegisterWaitForSingleObject(_taskReadyNotifyForIdle, (_, __) => OnSlaveProcessIdle(), null, -1, true);
        }

        /// <summary>
        /// First step of dispatch: takes one task, then a usable slave. While it holds a task,
        /// taskReadyWait is null and only the slave wait or a queued call leads to the next
        /// dispatch.
        /// </summary>
        private void TaskReadyCallback(object state, bool timedOut)
        {
            SlaveTask readyTask;
            initLock.EnterReadLock();
            try
            {
                if (!IsRunning)
                    return;
                // Reset before dequeuing, so an enqueue after this point sets the event again and
                // the re-registered wait fires instead of the signal being lost.
                _taskReadyNotify.Reset();
                if (!taskQueue.TryDequeue(out readyTask))
                {
                    taskReadyWait = ThreadPool.UnsafeRegisterWaitForSingleObject(_taskReadyNotify, TaskReadyCallback, null, -1, true);
                    return;
                }
                taskReadyWait = null;

                // first try popping subsequent items without waiting, in case more slaves are already ready
                SlaveInfo readySlave = null;
                // Slaves in ShutdownRequested or a later state are discarded from the stack; when
                // it runs empty, the task is held until slaveReadyNotify fires.
                while (readySlave is null || readySlave.State >= SlaveState.ShutdownRequested)
                {
                    if (!readyStack.TryPop(out readySlave))
                    {
                        slaveReadyWait = ThreadPool.UnsafeRegisterWaitForSingleObject(
                            slaveReadyNotify, 
                            (_, __) => SlaveReadyCallback(readyTask, null),
                            null, -1, true
                        );
                        return;
                    }
                }
                SlaveReadyCallback(readyTask, readySlave);
            }
            finally
            {
                initLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Called either with a slave already popped or with null after slaveReadyNotify fired.
        /// With null, it pops slaves itself until one is usable, and waits again if none is.
        /// </summary>
        private void SlaveReadyCallback(SlaveTask readyTask, SlaveInfo readySlave)
        {
            initLock.EnterReadLock();
            try
            {
                if (!IsRunning)
                    return;

                // Reset before popping, for the same reason as in TaskReadyCallback: a slave
                // pushed after this point sets the event again.
                slaveReadyWait = null;
                slaveReadyNotify.Reset();

                // Slaves that began shutting down are skipped, as in TaskReadyCallback, so ready
                // slaves below them are still used.
                while (readySlave is null || readySlave.State >= SlaveState.ShutdownRequested)
                {
                    if (!readyStack.TryPop(out readySlave))
                    {
                        slaveReadyWait = ThreadPool.UnsafeRegisterWaitForSingleObject(
                            slaveReadyNotify,
                            (_, __) => SlaveReadyCallback(readyTask, null),
                            null, -1, true
                        );
                        return;
                    }
                }

                // The next dispatch is queued before sending, so the following task does not wait
                // for this send to finish.
                ThreadPool.UnsafeQueueUserWorkItem(s => TaskReadyCallback(s, false), null);

                SendTaskToSlave(readyTask, readySlave);
            }
            finally
            {
                initLock.ExitReadLock();
            }

            
        }

        /// <summary>
        /// Any failure while sending goes to SlaveError, whose FailCurrentTask finds this task
        /// through SentToSlave.
        /// </summary>
        private void SendTaskToSlave(SlaveTask task, SlaveInfo slave)
        {
            if (PdfConfiguration.MultiprocessingTrace)
                logger.DebugFormat("Sending task {0} to slave {1} (pid {2})", task.Task.TaskId, slave.SlaveId, slave.TryGetPid());

            // Locks the slave's IPC stream so this command cannot interleave with a
            // ShutdownCommand from ShutdownSlave.
            lock (slave.IpcStream)
            {
                runningTasks.AddOrUpdate(task.Task.TaskId, task,
                    (guid, _) =>
                        throw new InvalidOperationException($"Duplicate running task: {guid}")
                );
                // SentToSlave links the task to its slave so FailCurrentTask can fail it when that
                // slave errors.
                task.SentToSlave = slave;
                slave.LastSentTaskId = task.Task.TaskId;

                try
                {
                    MultiProcessing.SendCommandToSlave(slave, task.Task);
                    task.Stopwatch.Start();
                    
                    // The wait is on the slave process handle, so it ends without timing out if
                    // the process exits; the first check comes after Timeout.
                    if (task.Task.Timeout > TimeSpan.Zero || task.Task.WithProgressTimeout > TimeSpan.Zero)
                    {
                        WaitHandle slaveExitedEvent = new CProcessWaitHandle(slave.SlaveProcess.SafeHandle);
                        task.TimeoutRegistrationWaitHandle = slaveExitedEvent;
                        task.TimeoutRegistration = ThreadPool.RegisterWaitForSingleObject(
                            slaveExitedEvent, 
                            GetTaskTimeoutCheckCallback(slaveExitedEvent, task, slave),
                            null, 
                            task.Task.Timeout, 
                            executeOnlyOnce: true
                        );
                    }
                }
                catch (Exception ex)
                {
                    SlaveError(slave, ex, handleIfExited: false);
                }
            }
        }

        /// <summary>
        /// The callback is captured in its own body so it can re-register itself. It times the task
        /// out when total elapsed time reaches WithProgressTimeout or the time since the slave's
        /// last update reaches Timeout.
        /// </summary>
        private WaitOrTimerCallback GetTaskTimeoutCheckCallback(WaitHandle slaveExitedEvent, SlaveTask task, SlaveInfo slave)
        {
            WaitOrTimerCallback callback = null;
            callback = (_, timedout) =>
            {
                if (!timedout)
                    return;

                // Total running time against WithProgressTimeout.
                var timeLeft = task.Task.WithProgressTimeout - task.Stopwatch.Elapsed;
                if (timeLeft <= TimeSpan.Zero)
                {
                    TaskTimedOut(task, slave);
                    return;
                }

                // Time since the slave last updated its tick count, against Timeout.
                var lastUpdateTick = slave.LastUpdatedTickCount;
                var now = Environment.TickCount;
                var timeSinceLastUpdate = TimeSpan.FromMilliseconds(now - lastUpdateTick);

                var timeoutTimeLeft = task.Task.Timeout - timeSinceLastUpdate;
                if (timeoutTimeLeft <= TimeSpan.Zero)
                {
                    TaskTimedOut(task, slave);
                    return;
                }

                // Waits again for the smaller margin. With Timeout 30 s and WithProgressTimeout
                // 300 s, a check at 30 s with the last update 10 s ago gives 270 s and 20 s, so
                // the next check comes in 20 s.
                var remaining = timeLeft < timeoutTimeLeft ? timeLeft : timeoutTimeLeft;
                ThreadPool.RegisterWaitForSingleObject(
                    slaveExitedEvent,
                    callback,
                    null,
                    remaining,
                    executeOnlyOnce: true
                );
            };

            return callback;
        }

        /// <summary>
        /// Removing from runningTasks decides the race with completion and failure; a re-registered
        /// check that fires after the task finished does nothing here.
        /// </summary>
        private void TaskTimedOut(SlaveTask task, SlaveInfo slave)
        {
            if (!runningTasks.TryRemove(task.Task.TaskId, out task))
            {
                //probably got removed and handled otherwise
                return;
            }

            try
            {
                // Lets TryGetTask find the task while RestartSlave and OnError run.
                currentCompletedTask.Value = task;
                PdfFactoryException e;
                // Thrown and caught so the exception carries a stack trace before it is logged and
                // passed on.
                try
                {
                    throw new PdfFactoryException(PdfFactoryException.Reasons.TimeOut,
                        $"Timed out while converting {task.Task.TaskId} (slave {slave.SlaveId} with pid {slave.TryGetPid()}) with {task.Task.Engine}");
                }
                catch (PdfFactoryException thrown)
                {
                    e = thrown;
                }
                logger.Warn(e.Message);
                // The slave is restarted before the task's error callback runs.
                RestartSlave(slave);
                task.OnError(e);
            }
            finally
            {
                currentCompletedTask.Value = null;
            }
        }

        /// <summary>
        /// Fires when a slave has not reported ready within TaskCleanupTimeout after completing a
        /// task; removing the cleanup entry decides the race with OnSlaveReady.
        /// </summary>
        private void TaskCleanupTimedOut(SlaveTask task, SlaveInfo slave)
        {
            if (!cleaningUpAfterTasks.TryRemove(slave.SlaveId, out task))
            {
                //probably got removed and handled otherwise
                return;
            }

            SlaveCleanupTimeoutException ex;
            try
            {
                throw new SlaveCleanupTimeoutException($"Slave {slave.SlaveId} (pid {slave.TryGetPid()}) timed out cleaning up after task {task.Task.TaskId}", slave, task.Task, null);
            }
            catch (SlaveCleanupTimeoutException thrown)
            {
                ex = thrown;
            }
            // With handleIfExited false, an already exited slave is routed through OnSlaveExited
            // instead.
            SlaveError(slave, ex, handleIfExited: false, useCommErrorMessage: false);
        }

        /// <summary>
        /// Returns false when TransitionState shows the exit was already handled, so cleanup and
        /// error reporting happen once per slave.
        /// </summary>
        internal bool OnSlaveExited(SlaveInfo si, Exception innerException = null)
        {
            var prevState = si.TransitionState(SlaveState.Killed);
            if (prevState <= 0)
            {
                //already handled
                return false;
            }

            if (PdfConfiguration.MultiprocessingTrace) 
                logger.DebugFormat("Slave {0} (pid {1}) exited.", si.SlaveId, si.TryGetPid());

            // A previous state of 2 or more reports the exit as a SlaveExitedException; a previous
            // state of 1 removes the slave without reporting an error.
            if (prevState >= 2)
            {
                Exception ex;
                try
                {
                    throw new SlaveExitedException(si.SlaveProcess.ExitCode, si, null, innerException);
                }
                catch (Exception thrown)
                {
                    ex = thrown;
                }
                // handleIfExited true keeps SlaveError from calling back into OnSlaveExited.
                SlaveError(si, ex, handleIfExited: true);
            }

            // Also runs when SlaveError has already restarted the slave; RemoveAndCleanupSlave
            // cleans up only if the slave is still listed.
            RemoveAndCleanupSlave(si);
            return true;
        }

        /// <summary>
        /// Searches running tasks, then cleanup entries, then the task completing on this async
        /// flow; returns null if none matches.
        /// </summary>
        internal SlaveTask TryGetTask(Guid currentTaskId)
        {
            if (runningTasks.TryGetValue(currentTaskId, out var task))
                return task;
            if (cleaningUpAfterTasks.TryGetValue(currentTaskId, out task))
                return task;
             
            var completing = currentCompletedTask.Value;
            if (completing != null && completing.Task?.TaskId == currentTaskId)
                return completing;
            
            return null;
        }

        /// <summary>
        /// handleIfExited false means the caller has not dealt with process exit. An exited slave
        /// is then passed to OnSlaveExited, and a slave being shut down is ignored.
        /// </summary>
        internal void SlaveError(SlaveInfo slave, Exception e, bool handleIfExited, bool useCommErrorMessage = true, bool failCurrentTask = true)
        {
            if (!handleIfExited && slave.SlaveProcess.HasExited)
            {
                OnSlaveExited(slave, e);
                return;
            }

            if (!handleIfExited && slave.State == SlaveState.ShutdownRequested)
                return;

            if (useCommErrorMessage)
            {
                var msg = $"Communication with slave {slave.SlaveId} (pid {slave.TryGetPid()}) failed.";
                // A failed health check is logged at Info rather than Error.
                if (e is HealthCheckFailedException) 
                    logger.Info(msg, e);
                else
                    logger.Error(msg, e);
            }
            else
                logger.Error(e.Message, e);

            // The slave is replaced before its task fails, so the task's error callback runs with
            // a new slave already starting.
            RestartSlave(slave);
            bool currentTaskExisted = false;
            if (failCurrentTask)
                currentTaskExisted = FailCurrentTask(slave, e);

            // When no task was running on the slave, the error is stored on it and reported to
            // MultiProcessing instead.
            if (!currentTaskExisted)
            {
                slave.Error = e;
                MultiProcessing.OnSlaveError(slave, e);
            }
        }

        /// <summary>
        /// Handles exceptions reported by a slave; ignored once the slave is shutting down, and a
        /// SlaveNeedsRestartException restarts without logging an error.
        /// </summary>
        internal void SlaveException(SlaveInfo slave, Exception e)
        {
            if (slave.State >= SlaveState.ShutdownRequested)
                return;

            if (!(e is SlaveNeedsRestartException))
            {
                logger.Error($"Exception from slave {slave.SlaveId} (pid {slave.TryGetPid()}).", e);
            }

            RestartSlave(slave);
            if (!FailCurrentTask(slave, e))
            {
                //nobody to fail
                slave.Error = e;
                MultiProcessing.OnSlaveException(slave, e);
            }
        }

        /// <summary>
        /// Scans all running tasks for the one sent to this slave and completes it with the error
        /// and restartRequired set; returns false if there is none.
        /// </summary>
        private bool FailCurrentTask(SlaveInfo slave, Exception e)
        {
            var sentTask = runningTasks.Select(kv => kv.Value).FirstOrDefault(t => slave.Equals(t.SentToSlave));
            if (sentTask == null)
                return false;
            OnTaskCompleted(slave, new TaskCompletedInfo(sentTask.Task.TaskId, null, e, restartRequired: true));
            return true;
        }

        /// <summary>
        /// Acts only when MarkRestarted returns true; it shuts down the old process and starts a
        /// new slave with a new id. RunSlave returns null when the pool has stopped, so then
        /// nothing replaces it.
        /// </summary>
        private void RestartSlave(SlaveInfo slave)
        {
            if (slave.MarkRestarted())
            {
                if (PdfConfiguration.MultiprocessingTrace) 
                    logger.DebugFormat("Restarting slave with current id {0} (pid: {1})", slave.SlaveId, slave.TryGetPid());
                ShutdownSlave(slave);
                RunSlave();
            }
        }

        /// <summary>
        /// Rethrows a Kill failure only when HasExited reports false (exited is true then); if the
        /// process is gone or HasExited itself throws, the failure is ignored.
        /// </summary>
        private void KillSlave(SlaveInfo slave)
        {
            try
            {
                slave.TransitionState(SlaveState.ShutdownRequested);
                slave.SlaveProcess.Kill();
            }
            catch (Exception ex)
            {
                var exited = false;
                try { exited = !slave.SlaveProcess.HasExited; } catch { }
                if (exited)
                {
                    logger.Fatal($"Killing slave {slave.SlaveId} (pid {slave.TryGetPid()}) failed", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Asks for a graceful exit and kills the process if it has not exited after
        /// ShutdownTimeout; if the request cannot be sent, it kills at once.
        /// </summary>
        private void ShutdownSlave(SlaveInfo slave)
        {
            try
            {
                // An already exited process only needs removal and cleanup.
                if (slave.SlaveProcess.HasExited)
                {
                    RemoveAndCleanupSlave(slave);
                    return;
                }

                slave.TransitionState(SlaveState.ShutdownRequested);
                lock (slave.IpcStream)
                {
                    MultiProcessing.SendCommandToSlave(slave, new ShutdownCommand());
                }
                var processHandle = new CProcessWaitHandle(slave.SlaveProcess.SafeHandle);
                // The wait on the process handle returns without timing out when the process
                // exits, so only a process still running at the deadline is killed.
                ThreadPool.RegisterWaitForSingleObject(processHandle, (_, timedOut) =>
                {
                    if (!timedOut) return;

                    logger.WarnFormat("Shutdown of slave {0} (pid {1}) timed out, killing it.", slave.SlaveId, slave.TryGetPid());
                    KillSlave(slave);
                }, null, (int)PdfConfiguration.ShutdownTimeout.Value.TotalMilliseconds, true);
            }
            catch (Exception e)
            {
                logger.Warn($"Error while requesting shutdown of slave {slave.SlaveId} (pid {slave.TryGetPid()})", e);
                KillSlave(slave);
            }

        }

        /// <summary>
        /// TryRemove ensures each task is completed only once among completion, timeout and
        /// FailCurrentTask.
        /// </summary>
        public void OnTaskCompleted(SlaveInfo slave, TaskCompletedInfo tci)
        {
            if (!runningTasks.TryRemove(tci.TaskId, out var task))
            {
                //we got removed previously probably because slave timed out and we restarted it 
                //or some other problem with the slave occurred leading to a restart
                return;
            }

            try
            {
                // Exposes the task to TryGetTask for the duration of its completion callbacks.
                currentCompletedTask.Value = task;
                TaskCompletedCore(slave, task, tci);
            }
            finally
            {
                currentCompletedTask.Value = null;
            }
        }

        /// <summary>
        /// Stops timing, cancels the timeout wait, and moves or deletes the slave's temporary
        /// files. It then either restarts the slave or starts a cleanup timeout, and finally calls
        /// the task's success or error callback.
        /// </summary>
        private void TaskCompletedCore(SlaveInfo slave, SlaveTask task, TaskCompletedInfo tci)
        {
            if (PdfConfiguration.MultiprocessingTrace)
            {
                logger.DebugFormat("Task {0} completed on slave {1} (pid {2}). Result={3}, Error={4}, RestartRequired={5}",
                    task.Task.TaskId, slave.SlaveId, slave.TryGetPid(), tci.Result, tci.Error, tci.RestartRequired);
            }

            task.Stopwatch.Stop();

            try
            {
                if (task.TimeoutRegistration != null) task.TimeoutRegistration.Unregister(task.TimeoutRegistrationWaitHandle);
            }
            catch (Exception ex) { logger.Warn("Failed unregistering timeout threadpool task.", ex); }

            if (tci.Error != null)
            {
                // On failure the slave's pending files are deleted; on success ownership of them
                // passes to the task context and the slave's list is emptied.
                MultiProcessing.DeletePendingFiles(slave, "task failed");
            }
            else
            {
                //cleanup in pdf factory
                if (PdfConfiguration.CleanupTrace)
                    logger.DebugFormat(
                        "Moving temp resources for {0} to task context {1}:\n{2}",
                        slave.SlaveId, 
                        task.Context,
                        string.Join("\n", slave.FilesForDeletion)
                    );

                foreach (var f in slave.FilesForDeletion)
                    task.Context.AddFileForDeletion(f);
                slave.FilesForDeletion.Clear();
            }

            // Without a restart, the slave must report ready again through OnSlaveReady within
            // TaskCleanupTimeout, or infinitely when timeouts are disabled.
            if (tci.RestartRequired) RestartSlave(slave);
            else
            {
                // wait for process to exit while cleaning up
                var cleanupTimeout = PdfConfiguration.DisableTimeout ?
                    -1 : (long)PdfConfiguration.TaskCleanupTimeout.Value.TotalMilliseconds;

                // Added before the wait is registered, so a timeout that fires immediately, or a
                // ready signal from the slave, finds the entry.
                cleaningUpAfterTasks.TryAdd(slave.SlaveId, task);
                WaitHandle slaveExitedEvent = new CProcessWaitHandle(slave.SlaveProcess.SafeHandle);
                task.TimeoutRegistrationWaitHandle = slaveExitedEvent;
                try
                {
                    task.TimeoutRegistration = ThreadPool.RegisterWaitForSingleObject(
                        slaveExitedEvent,
                        (_, timedout) =>
                        {
                            // A process exit ends the wait without a timeout and is ignored here.
                            if (timedout) TaskCleanupTimedOut(task, slave);
                        },
                        null,
                        cleanupTimeout,
                        executeOnlyOnce: true
                    );
                }
                catch //if anything goes wrong when starting processes and such, just end this task thread and continue to error handling there
                {
                }
            }

            // Callbacks run after the slave's follow-up is arranged, inside a conversion context
            // built from the task's context.
            PdfConversionContext.DoWithNewContext(task.Context, () =>
            {
                if (tci.Error != null)
                    task.OnError(tci.Error);
                else
                    task.OnSuccess(tci.Result);
            });

        }

        /// <summary>
        /// TryRemove ensures CleanupSlave runs once even when exit handling and shutdown both reach
        /// here.
        /// </summary>
        private bool RemoveAndCleanupSlave(SlaveInfo si)
        {
            bool removed = RunningSlaves.TryRemove(si.SlaveId, out var _);
            if (removed)
                CleanupSlave(si);
            return removed;
        }

        /// <summary>
        /// Releases the slave's shared memory, tick-count file, desktop and pending files.
        /// </summary>
        private void CleanupSlave(SlaveInfo si)
        {
            int pidValue = 0;
            si.MemoryMappedViewHandle.Close();
            si.TickCountFile.Dispose();
            // Outside Windows a temp file named by the slave id is also deleted.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                File.Delete(Path.Combine(Path.GetTempPath(), si.SlaveId.ToString()));
            // pidValue stays 0 when the process no longer exists and Id throws.
            try
            {
                pidValue = si.SlaveProcess.Id;
            }
            catch
            {
                //process does not exist anymore
            }
            if (si.Desktop != null)
            {
                bool canDeleteLockfile = DesktopCleanupHandler.DoCleanup(si.Desktop, null, new[] { pidValue });
                try
                {
                    string lockFileName = si.DesktopLockFile.Name;
                    si.DesktopLockFile.Close();
                    // The desktop lock file is always closed but deleted only when DoCleanup
                    // returns true.
                    if (canDeleteLockfile)
                        File.Delete(lockFileName);
                }
                catch
                {
                    //not importand
                }
            }
            MultiProcessing.DeletePendingFiles(si, "cleanup");
        }

        /// <summary>
        /// StopPool's task is not awaited, so Dispose returns once shutdown has been requested,
        /// before the slave processes have exited.
        /// </summary>
        public void Dispose()
        {
            StopPool();
            GC.SuppressFinalize(this);
        }
        
        #endregion
    }
}
