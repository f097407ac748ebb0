using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace PrivaVia.Tasks
{
    /// <summary>
    /// Synchronization context that runs posted callbacks one after another on thread pool threads.
    /// Used by <see cref="TaskUtils"/>.ExecuteInSynchronousContext.
    /// </summary>
    public class SynchronousThreadPoolSynchronizationContext : SynchronizationContext
    {
        /// <summary>
        /// Maximum time in milliseconds spent draining the queue before the rest is left for the next drain.
        /// </summary>
        private const int MaxProcessingTimePerQueueDrain = 500;

        /// <summary>
        /// Marks which instance is running callbacks on the current pool thread, so that Send can
        /// run inline instead of deadlocking.
        /// </summary>
        [ThreadStatic]
        private static SynchronousThreadPoolSynchronizationContext curThreadContext;

        /// <summary>
        /// QueueHelper holds the owner only weakly, so the pool registration does not keep this
        /// context alive.
        /// </summary>
        private QueueHelper queueHelper;

        public SynchronousThreadPoolSynchronizationContext()
        {
            this.queueHelper = new QueueHelper(this);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            this.queueHelper
                .Queue
                .Enqueue(
                    Tuple.Create(
                        (SendOrPostCallback)(s =>
                        {
                            // The previous value is restored in finally, so nested or foreign
                            // contexts on the same pool thread stay correct even if d throws.
                            SynchronousThreadPoolSynchronizationContext oldCtx = curThreadContext;
                            try
                            {
                                curThreadContext = this;
                                d(s);
                            }
                            finally
                            {
                                curThreadContext = oldCtx;
                            }
                        }),
                        state
                ));

            this.queueHelper.WorkEnqueued.Set();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if(curThreadContext == this)
            {
                // on the same thread? then just execute it.
                d(state);
            }
            else
            {

                //Force asynchronous execution context via a synchronous channel.
                using(var ev = new ManualResetEventSlim(false))
                {
                    Exception error = null;

                    Post(s =>
                    {
                        try
                        {
                            d(s);
                        }
                        catch(Exception ex)
                        {
                            error = ex;
                        }
                        finally
                        {
                            ev.Set();
                        }
                    }, state);

                    // Blocks until a pool thread has run d; an exception from d is rethrown here.
                    ev.Wait();
                    if(error != null)
                        ExceptionDispatchInfo.Capture(error).Throw();
                }
            }
        }


        /// <summary>
        /// Wakes the drain one last time so QueueHelper sees the owner is gone and can unregister
        /// when the queue is empty.
        /// </summary>
        ~SynchronousThreadPoolSynchronizationContext()
        {
            this.queueHelper.WorkEnqueued.Set();
        }

        private class QueueHelper
        {
            private RegisteredWaitHandle registeredWaitHandle;
            private WeakReference<SynchronousThreadPoolSynchronizationContext> owner;
            private int draining;

            public ConcurrentQueue<Tuple<SendOrPostCallback, object>> Queue
                    { get; private set; } = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();
            public ManualResetEvent WorkEnqueued
                    { get; private set; } =  new ManualResetEvent(false);

            public QueueHelper(SynchronousThreadPoolSynchronizationContext owner)
            {
                this.owner = new WeakReference<SynchronousThreadPoolSynchronizationContext>(owner);
                // Timeout -1 waits with no limit, and executeOnlyOnce false keeps the callback
                // firing each time the event is set.
                this.registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(
                                                                        this.WorkEnqueued,
                                                                        new WaitOrTimerCallback(DrainQueueCallback),
                                                                        null,
                                                                        -1,
                                                                        false);
            }


            /// <summary>
            /// When we have work to do, drain the queue. 
            /// If queue is empty then and owner was garbage collected then to assume that no work will be coming in the future, and that we can de-register the queue helper.
            /// </summary>
            public void DrainQueueCallback(object state, bool timedOut)
            {
                if(Interlocked.CompareExchange(ref this.draining, 1, 0) != 0)
                {
                    // Another drain is running; it signals again when it finishes with work left.
                    this.WorkEnqueued.Reset();
                    if(Volatile.Read(ref this.draining) == 0 && this.Queue.Count > 0)
                        this.WorkEnqueued.Set();
                    return;
                }
                try
                {
                    this.DrainQueue();
                }
                finally
                {
                    Interlocked.Exchange(ref this.draining, 0);
                }
                if(this.Queue.Count > 0)
                    this.WorkEnqueued.Set();

                SynchronousThreadPoolSynchronizationContext owner;
                // A collected owner plus an empty queue means nothing can post any more, so the
                // wait registration is dropped.
                if(!this.owner.TryGetTarget(out owner) && this.Queue.Count == 0)
                    this.registeredWaitHandle.Unregister(this.WorkEnqueued);
            }

            private void DrainQueue()
            {
                // Reset comes before dequeuing, so items posted during the drain set the event
                // again.
                this.WorkEnqueued.Reset();

                Tuple<SendOrPostCallback, object> work;
                var stopwatch = Stopwatch.StartNew();
                while(this.Queue.TryDequeue(out work))
                {
                    work.Item1(work.Item2);
                    // After roughly 500 ms the drain stops; the item that crossed the limit has
                    // already run.
                    if(stopwatch.ElapsedMilliseconds > MaxProcessingTimePerQueueDrain)
                    {
                        break;
                    }
                }

                // Leftover items set the event again, so the pool schedules another drain instead
                // of blocking this thread.
                if(this.Queue.Count > 0)
                    this.WorkEnqueued.Set();
            }

        }
    }
}
