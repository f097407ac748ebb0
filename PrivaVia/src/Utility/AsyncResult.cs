using System;
using System.Reflection;
using System.Threading;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Runs work on a thread-pool thread and then calls the callback on that thread. The callback
    /// fetches the result with FetchResultsFromAsyncOperation, which throws what the work threw.
    /// </summary>
    public class AsyncResult<TArgs, TResult>
    {
        private TResult _result;
        private Exception _exception;

        public AsyncResult(Func<TArgs, AsyncResult<TArgs, TResult>, TResult> workToBeDone, AsyncCallback<TArgs, TResult> cbMethod, TArgs args)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    _result = workToBeDone(args, this);
                }
                catch (Exception e)
                {
                    _exception = e;
                }
                cbMethod?.Invoke(this);
            });
        }

        public AsyncResult(Func<TArgs, TResult> workToBeDone, AsyncCallback<TArgs, TResult> cbMethod, TArgs args)
            : this((a, _) => workToBeDone(a), cbMethod, args)
        {
        }

        public TResult FetchResultsFromAsyncOperation()
        {
            if (_exception != null)
                throw new TargetInvocationException(_exception);
            return _result;
        }
    }
}
