using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;

using PrivaVia.StringUtility;

namespace PrivaVia.Tasks
{
    public static class TaskUtils
    {
        /// <summary>
        /// Incantation for waiting for an asynchronous process to finish for procedures that cannot be awaited on due to
        /// dependant behavior elsewhere. This will unwrap the aggregate exception if we encounter one.
        /// </summary>
        public static T DangerousWaitAndUnwrapAggregateException<T>(Task<T> task)
            {
                try
                {
                    // Blocks the calling thread until the task finishes. On a single-threaded
                    // context that the task needs, this can deadlock.
                    return task.Result;
                }
                catch(AggregateException e) when(e.InnerExceptions.Count > 0)
                { 
                    //Preserve the original stack trace.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerExceptions[0]).Throw();
                    // Unreachable; it only satisfies the compiler's need for every path to return
                    // or throw.
                    throw; //We know this will always be thrown, but the compiler doesn't.
                }
            }

        /// <summary>
        /// Incantation for waiting for an asynchronous process to finish for procedures that cannot be awaited on due to
        /// dependant behavior elsewhere. This will unwrap the aggregate exception if we encounter one.
        /// </summary>
        public static void DangerousWaitAndUnwrapAggregateException(Task task)
            {
                try
                {
                    task.Wait();
                }
                catch(AggregateException e) when(e.InnerExceptions.Count > 0)
                {
                    //Preserve the original stack trace.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerExceptions[0]).Throw();
                }
            }


        /// <summary>
        /// True if the current SynchronizationContext is one that is known to be synchronous.
        /// </summary>
        public static bool IsSynchronousContext
        {
            get
            {
                SynchronizationContext ctx = SynchronizationContext.Current;
                if(ctx == null)
                    return false;
                if(IsSingleThreadedContext)
                    return true;
                if(ctx is SynchronousThreadPoolSynchronizationContext)
                    return true;

                // These ASP.NET contexts are matched by type name, so this library does not need a
                // reference to System.Web.
                string name = ctx.GetType().FullName;
                return
                    name == "System.Web.AspNetSynchronizationContext" || name == "System.Web.LegacyAspNetSynchronizationContext";
            }
        }

        /// <summary>
        /// True if the current SynchronizationContext is one that is known to be single-threaded.
        /// </summary>
        public static bool IsSingleThreadedContext
        {
            get
            {
                SynchronizationContext ctx = SynchronizationContext.Current;
                if((object)ctx == null)
                    return false;
                if(ctx is SingleThreadedSynchronizationContext)
                    return true;

                // WPF and WinForms contexts are matched by name, so this library does not need
                // references to those UI assemblies.
                string name = ctx.GetType().FullName;
                return
                    name == "System.Windows.Threading.DispatcherSynchronizationContext" || name == "System.Windows.Forms.WindowsFormsSynchronizationContext";
            }
        }

        /// <summary>
        /// Runs the task returned by getTask inside a <see cref="SingleThreadedSynchronizationContext"/>, so that its continuations
        /// execute on the calling thread, and returns its result. The first inner exception of a failed task is rethrown unwrapped.
        /// </summary>
        public static T ExecuteSingleThreaded<T>(Func<Task<T>> getTask)
        {
            Task<T> task = null;
            var callback = new Func<Task>(() =>
            {
                // Captured in the callback so the typed task can be read after
                // ExecuteSingleThreaded returns, by which time it has completed.
                task = getTask();
                return task;
            });
            SingleThreadedSynchronizationContext.ExecuteSingleThreaded(callback, null);
            // The task has already completed, so this never blocks; it only unwraps the result or
            // the exception.
            return DangerousWaitAndUnwrapAggregateException(task);
        }

        /// <summary>
        /// Unlike <see cref="TaskUtils.ExecuteSingleThreaded{T}(Func{Task{T}})"/> this just returns, but has same behavior as it <see cref="TaskUtils.ExecuteSingleThreaded{T}(Func{Task{T}})"/>.
        /// </summary>
        public static void ExecuteSingleThreaded(Func<Task> getTask)
        {
            Task task = null;
            var callback = new Func<Task>(() =>
            {
                task = getTask();
                return task;
            });
            SingleThreadedSynchronizationContext.ExecuteSingleThreaded(callback, null);
            DangerousWaitAndUnwrapAggregateException(task);
        }

        /// <summary>
        /// If the current SynchronizationContext is one that is known to be synchronous, calls act
        /// and returns its result.
        /// 
        /// Otherwise, temporarily registers an instance of <see cref="SynchronousThreadPoolSynchronizationContext"/>
        /// as the current synchronization context while calling act, then restores the previous one.
        /// </summary>
        public static T ExecuteInSynchronousContext<T>(Func<T> act)
        {
            // Already synchronous contexts, single-threaded ones included, are left in place.
            if(IsSynchronousContext)
                return act();

            var oldCtx = SynchronizationContext.Current;
            try
            {
                // act sees the new context only while it runs synchronously; the previous one is
                // restored even if act throws.
                SynchronizationContext.SetSynchronizationContext(new SynchronousThreadPoolSynchronizationContext());
                return act();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldCtx);
            }
        }

        /// <summary>
        /// If the current SynchronizationContext is one that is known to be synchronous, calls act.
        /// 
        /// Otherwise, temporarily registers an instance of <see cref="SynchronousThreadPoolSynchronizationContext"/>
        /// as the current synchronization context while calling act, then restores the previous one.
        /// </summary>
        public static void ExecuteInSynchronousContext(Action act)
        {
            if(IsSynchronousContext)
            {
                act();
                return;
            }

            var oldCtx = SynchronizationContext.Current;
            try
            {
                SynchronizationContext.SetSynchronizationContext(new SynchronousThreadPoolSynchronizationContext());
                act();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldCtx);
            }
        }

        /// <summary>
        /// If a task does timeout, awaiting on the recieving task will return the value via timeoutHandler().
        /// 
        /// None of the TaskUtils.WithTimeout(*) methods can actually properly terminate a task without a CancellationTokenSource.
        /// 
        /// Also clarifies that timeouts are relative WITHOUT reference to task start!!
        /// 
        /// This method will call <see cref="CancellationTokenSource.Cancel()"/> if the timeout was reached and the non-null <paramref name="taskCancellationSrc"/> is passed.
        /// </summary>
        public static async Task<T> WithTimeout<T>(this Task<T> task, CancellationTokenSource taskCancellationSrc, TimeSpan timeout, Func<Task<T>> timeoutHandler)
        {
            // Cancelling this source when the task wins stops the pending delay from running to
            // its end.
            var timeoutCancallationSrc = new CancellationTokenSource();
            var timeoutTask = Task.Delay(timeout, timeoutCancallationSrc.Token);
            // Timing starts at this call, not when the task started. On timeout, task keeps
            // running unless taskCancellationSrc stops it.
            if(await Task.WhenAny(timeoutTask, task) == task)
            {
                timeoutCancallationSrc.Cancel();
                return await task;
            }

            taskCancellationSrc?.Cancel();
            // A fault of the original task after the timeout is never observed here.
            return await timeoutHandler();
        }

        /// <summary>
        /// If a task does timeout, awaiting on the recieving task will return the value via timeoutHandler(). The task itself is not canceled.
        /// </summary>
        public static Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout, Func<Task<T>> timeoutHandler) =>
            task.WithTimeout(null, timeout, timeoutHandler);

        /// <summary>
        /// If a task does timeout, awaiting on the recieving task will return the value via timeoutHandler().
        /// 
        /// This method will call <see cref="CancellationTokenSource.Cancel()"/> if the timeout was reached and the non-null <paramref name="taskCancellationSrc"/> is passed.
        /// </summary>
        public static Task<T> WithTimeout<T>(this Task<T> task, CancellationTokenSource taskCancellationSrc, TimeSpan timeout, Func<T> timeoutHandler) =>
            task.WithTimeout(taskCancellationSrc, timeout, () => Task.FromResult(timeoutHandler()));

        /// <summary>
        /// If a task does timeout, awaiting on the recieving task will return the value via timeoutHandler(). The task itself is not canceled.
        /// </summary>
        public static Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout, Func<T> timeoutHandler) =>
            task.WithTimeout(null, timeout, timeoutHandler);

        /// <summary>
        /// Awaits the task without handing it back to the caller.
        /// If <paramref name="errorHandling"/> is given, any exception is passed to it; otherwise the exception is rethrown.
        /// </summary>
        public static async void FireAndForgetSafeAsync(this Task task, Action<Exception> errorHandling = null)
        {
            try
            {
                await task;
            }
            catch(Exception ex)
            {
                if(errorHandling == null)
                    throw;

                errorHandling(ex);
            }
        }


        /// <summary>
        /// True if the task has completed, been canceled or faulted.
        /// </summary>
        public static bool HasTerminated(this Task task)
            => task.IsCompleted || task.IsCanceled || task.IsFaulted;

        /// <summary>
        /// Throws if the task has not terminated yet.
        /// </summary>
        public static void EnsureTaskHasTerminated(this Task task)
        {
            if(!task.HasTerminated())
                throw new ArgumentException("The task has not terminated yet");
        }

        /// <summary>
        /// Returns the result of a task that has already terminated; throws if it has not.
        /// Exceptions of a failed task are rethrown unwrapped.
        /// </summary>
        public static T FetchResultFromCompletedTask<T>(this Task<T> task)
        {
            // Checked first, so the unwrapping call below never blocks.
            task.EnsureTaskHasTerminated();
            return DangerousWaitAndUnwrapAggregateException(task);
        }
    }
}
