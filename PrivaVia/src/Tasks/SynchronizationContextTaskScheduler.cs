/*
 * Adapts a SynchronizationContext into a TaskScheduler. Each queued task is posted to that
 * context, paired with this scheduler in a tuple, and a shared static callback unpacks the pair
 * and runs the task through the scheduler that queued it. A task runs inline only when the calling
 * thread's current context is this same instance, and the scheduler reports a concurrency level of
 * 1.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Security;

namespace PrivaVia.Tasks
{
    /// <summary>
    /// Complementary TaskScheduler to <see cref="SynchronizationContext"/>: queued tasks are posted to the given synchronization context,
    /// and tasks are only executed inline when that context is the current one.
    /// </summary>
    public class SynchronizationContextTaskScheduler : TaskScheduler
    {
        private SynchronizationContext m_synchronizationContext;

        public SynchronizationContextTaskScheduler(SynchronizationContext synContext)
        {
            // The context is stored without further checks, and QueueTask and TryExecuteTaskInline
            // use it directly, so a null one is refused here.
            if(synContext == null)
            {
                throw new ArgumentNullException("synContext");
            }

            m_synchronizationContext = synContext;
        }

        [SecurityCritical]
        protected override void QueueTask(Task task)
        {
            m_synchronizationContext.Post(s_postCallback, Tuple.Create<SynchronizationContextTaskScheduler, Task>(this, task));
        }

        [SecurityCritical]
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // This is a reference comparison, so a different context instance, even one of the
            // same type, makes the task go back through Post.
            if(SynchronizationContext.Current == m_synchronizationContext)
            {
                return TryExecuteTask(task);
            }

            return false;
        }

        [SecurityCritical]
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            // Returning null tells debuggers that the queued tasks can't be listed; they sit only
            // in the context's own queue.
            return null;
        }

        public override int MaximumConcurrencyLevel
        {
            get
            {
                return 1;
            }
        }

        private static void PostCallback(object obj)
        {
            var task = (Tuple<SynchronizationContextTaskScheduler, Task>)obj;
            task.Item1.TryExecuteTask(task.Item2);
        }

        /// <summary>
        /// One delegate is shared by all instances, so each QueueTask call allocates only the
        /// tuple.
        /// </summary>
        static SendOrPostCallback s_postCallback = new SendOrPostCallback(PostCallback);
    }
}
