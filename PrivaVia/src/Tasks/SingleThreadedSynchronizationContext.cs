using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;


namespace PrivaVia.Tasks
{
    /// <summary>
    /// The primary exposed API is the static ExecuteSingleThreaded method.
    /// 
    /// <para>While the asynchronous operation runs, every callback posted to this context is executed on the thread that started it,
    /// giving a sequential context for task continuations. Work posted after the operation has completed is handed to the
    /// fallback context, if one was given.</para>
    /// </summary>
    public class SingleThreadedSynchronizationContext : SynchronizationContext
    {
        /// <summary>
        /// The context that was current before this one; it is restored when
        /// ExecuteSingleThreadedCore exits.
        /// </summary>
        SynchronizationContext parentSyncCtx;
        SynchronizationContext fallbackCtx;
        /// <summary>
        /// Stays null until a() returns. Until then CheckRunning treats the context as running.
        /// </summary>
        IAsyncResult asyncOp;
        /// <summary>
        /// The thread that created this context; ExecuteSingleThreadedCore drains the queue on this
        /// same thread.
        /// </summary>
        Thread thread;
        ManualResetEvent workEnqueued = new ManualResetEvent(false);
        ConcurrentQueue<Tuple<SendOrPostCallback, object>> queue = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();

        private SingleThreadedSynchronizationContext(SynchronizationContext parentSyncCtx, SynchronizationContext fallbackCtx)
        {
            thread = Thread.CurrentThread;

            this.parentSyncCtx = parentSyncCtx;
            this.fallbackCtx = fallbackCtx;
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // Once the operation has completed, work goes to the fallback. With no fallback,
            // CheckRunning throws instead.
            if(!CheckRunning())
            {
                fallbackCtx.Send(d, state);
                return;
            }

            // Running inline on the owning thread avoids waiting on an event that only this same
            // thread could set.
            if(Thread.CurrentThread == thread)
            {
                d(state);
                return;
            }

            //Force asynchronous execution context via a syncronous channel.
            using(var ev = new ManualResetEventSlim(false))
            {
                ExceptionDispatchInfo error = null;

                Post(s => {
                    try { d(s); }
                    catch(Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { ev.Set(); }
                }, state);

                // Blocks the calling thread until the owning thread has run d; if d throws, the
                // exception is rethrown on the calling thread.
                ev.Wait();
                error?.Throw();
            }

        }



        private bool CheckRunning()
        {
            if(asyncOp?.IsCompleted ?? false)
            {
                if(fallbackCtx != null)
                    return false;
                else
                    throw new ObjectDisposedException("SingleThreadedSynchronizationContext");
            }
            return true;
        }


        /// <summary>
        /// Shared with the final drain so that Post cannot slip an item in between the last drain
        /// and the completion flag.
        /// </summary>
        private object finalDrainQueueLock = new object();
        private bool finalDrainQueueCompleted = false;

        public override void Post(SendOrPostCallback d, object state)
        {
            if(!CheckRunning())
            {
                fallbackCtx.Post(d, state);
                return;
            }


            // The item is queued before the completion check below, so it goes either to the final
            // drain or to the fallback pass.
            queue.Enqueue(Tuple.Create(d, state));
            try
            {
                // The event is disposed when ExecuteSingleThreadedCore exits; a late Set is
                // ignored because the item already sits in the queue.
                workEnqueued.Set();
            }
            catch(ObjectDisposedException) { }

            if(asyncOp?.IsCompleted ?? false)
            {
                lock(finalDrainQueueLock)
                {
                    // If the final drain has not finished yet, it still holds the lock and will
                    // pick this item up.
                    if(!finalDrainQueueCompleted)
                        return;

                    if(fallbackCtx != null)
                        SendUncompletedWorkToFallbackSyncCtx();
                    else if(queue.Count > 0)
                        throw new ObjectDisposedException("SingleThreadedSynchronizationContext");
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread until the operation returned by a completes, running its
        /// posted continuations on that thread meanwhile.
        /// </summary>
        public static void ExecuteSingleThreaded(Func<IAsyncResult> a, SynchronizationContext fallbackCtxForUncompletedWorkAfterCompletion)
            => new SingleThreadedSynchronizationContext(SynchronizationContext.Current, fallbackCtxForUncompletedWorkAfterCompletion)
                    .ExecuteSingleThreadedCore(a);

        private void ExecuteSingleThreadedCore(Func<IAsyncResult> a)
        {
            try
            {
                // Set before a() runs, so continuations captured by the operation post back to
                // this context.
                SetSynchronizationContext(this);

                asyncOp = a();

                // WaitAny returns the lowest signalled index, so completion of the operation
                // (index 0) wins over queued work.
                var toWait = new[] { asyncOp.AsyncWaitHandle, workEnqueued };

                //Wait until either the asynchronous operation has finished or work has been queued,
                //and drain the queue on this thread each time work arrives.

                while(true)
                {
                    int index;
                    try
                    {
                        index = WaitHandle.WaitAny(toWait);

                    }
                    catch(ObjectDisposedException)
                    {
                        //A wait handle was disposed, treat the operation as finished.
                        index = 0;
                    }

                    if(index == 0)
                    {
                        //The async operation has finished
                        //Execute a final drain queue 
                        lock(finalDrainQueueLock)
                        {
                            // Runs work queued just before completion while finalDrainQueueLock is
                            // held, so a concurrent Post must wait.
                            DrainQueue();

                            //From here on, Post hands late work to the fallback context.
                            finalDrainQueueCompleted = true;
                            return;
                        }
                    }

                    DrainQueue();
                }

            }
            finally
            {
                SetSynchronizationContext(parentSyncCtx);
                // Posts arriving after this rely on the ObjectDisposedException catch in Post.
                workEnqueued.Dispose();
            }


        }

        private void DrainQueue()
        {
            // Reset comes before dequeuing, so an item enqueued during the drain sets the event
            // again and is not missed.
            workEnqueued.Reset();
            Tuple<SendOrPostCallback, object> a;
            while(queue.TryDequeue(out a))
            {
                a.Item1(a.Item2);
            }
        }

        private void SendUncompletedWorkToFallbackSyncCtx()
        {
            Tuple<SendOrPostCallback, object> a;
            while(queue.TryDequeue(out a))
            {
                // Each callback is posted to the fallback.
                fallbackCtx.Post(a.Item1, a.Item2);
            }
        }


    }
}
