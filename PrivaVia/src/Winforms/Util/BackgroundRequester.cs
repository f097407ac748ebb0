/*
 * Debounces requests and runs only the most recent one on its own background thread, delivering
 * the response, failure and progress events for that latest run alone. When GracePeriod is
 * positive, Request restarts a System.Timers.Timer, and the timer callback executes the last
 * stored request; with zero or less it executes at once. Every execution gets a fresh key object,
 * and each event helper compares its run's key with the latest one under a lock, so results from
 * superseded runs are dropped.
 */
using System;
using System.Linq;
using System.Threading;
using System.Timers;

namespace PrivaVia.Winforms.Util
{
    public class BackgroundRequester<TRequest, TResponse> : IDisposable
    {
        public event ResponseReadyHandler ResponseReady;
        public event RequestFailedHandler RequestFailed;
        public event ProgressIndicationHandler ProgressIndication;

        public delegate TResponse RequestExecutor(TRequest request);
        public delegate void ResponseReadyHandler(TRequest request, TResponse response);
        public delegate void RequestFailedHandler(TRequest request, Exception exception);
        private RequestExecutor _executor;
        public delegate void ProgressIndicationHandler(bool requestIsExecuting);

        /// <summary>
        /// The period is in milliseconds. The timer interval is clamped to at least 1 because
        /// System.Timers.Timer rejects intervals of zero or less, while a period of 0 or less makes
        /// Request bypass the timer. Setting the period stops a pending timer.
        /// </summary>
        public int GracePeriod
        {
            get { return _gracePeriod; }
            set
            {
                _gracePeriod = value;
                _gracePeriodTimer.Stop();
                _gracePeriodTimer.Interval = Math.Max(_gracePeriod,1);
            }
        }
        private bool _running;
        private System.Timers.Timer _gracePeriodTimer;
        private int _gracePeriod = 250; // internal grace period
        private object _lastKey = null;
        private object _requestLockObject = new object();
        private TRequest _lastRequest;

        private class RequestWrapper
        {
            private BackgroundRequester<TRequest, TResponse> _parent;
            private TRequest _value;
            private object _key;
            private RequestExecutor _executor;

            public RequestWrapper(TRequest value, RequestExecutor executor, BackgroundRequester<TRequest, TResponse> parent, object key)
            {
                _value = value;
                _key = key;
                _parent = parent;
                _executor = executor;
            }

            public TRequest Value
            {
                get { return _value; }
                set { _value = value; }
            }

            public object Key
            {
                get { return _key; }
            }

            /// <summary>
            /// Runs on the thread started by ExecuteRequest. Progress goes true before the executor
            /// and false afterwards, even on failure; a failure reported as unhandled is rethrown
            /// on this thread.
            /// </summary>
            internal void HandleRequest()
            {
                try
                {
                    _parent.DoProgressIndication(true, Key);
                    var response = _executor(Value);
                    _parent.DoResponseReady(Value, response, Key);
                }
                catch (Exception ex)
                {
                    if (!_parent.DoRequestFailed(Value, ex, Key)) throw;
                }
                finally
                {
                    _parent.DoProgressIndication(false, Key);
                }
            }
        }

        public BackgroundRequester(RequestExecutor executor)
        {
            _gracePeriodTimer = new System.Timers.Timer(GracePeriod);
            _gracePeriodTimer.Stop();
            _gracePeriodTimer.Elapsed += GracePeriodCallback;
            _executor = executor;
            _running = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Example with the default 250 ms: Request(A) at 0 ms and
        /// Request(B) at 100 ms restart the timer, so only B executes, at about 350 ms.
        /// </summary>
        private void GracePeriodCallback(object sender, EventArgs e)
        {
            _gracePeriodTimer.Stop();
            ExecuteRequest(_lastRequest);
        }

        public virtual void Request(TRequest request)
        {
            if (!_running) return;
            if (GracePeriod > 0)
            {
                _lastRequest = request;
                _gracePeriodTimer.Stop();
                _gracePeriodTimer.Start();
            }
            else
            {
                ExecuteRequest(request);
            }
        }

        private void ExecuteRequest(TRequest request)
        {
            RequestWrapper wrap;
            lock (_requestLockObject)
            {
                // A new key makes every earlier run stale, even while its thread is still working;
                // the older thread is not stopped.
                _lastKey = new object();
                wrap = new RequestWrapper(request, _executor, this, _lastKey);
            }
            var thread = new Thread(wrap.HandleRequest);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            RequestFailed = null;
            ResponseReady = null;
            ProgressIndication = null;
            // Later Request calls return immediately; threads already started run to completion
            // with no handlers left to call.
            _running = false;
            _gracePeriodTimer.Stop();
        }

        private void DoProgressIndication(bool requestIsExecuting, object key)
        {
            lock (_requestLockObject)
            {
                // A stale run's progress is suppressed, so a newer run's true is never followed by
                // an older run's false.
                if (_lastKey != key) return;
            }
            var handler = ProgressIndication;
            if (handler != null)
                handler(requestIsExecuting);
        }

        internal void DoResponseReady(TRequest request, TResponse response, object key)
        {
            lock (_requestLockObject)
            {
                if (_lastKey != key) return;
            }
            var handler = ResponseReady;
            if (handler != null)
                handler(request, response);
        }

        private bool DoRequestFailed(TRequest request, Exception ex, object key)
        {
            lock (_requestLockObject)
            {
                // Stale failures count as handled, so they are neither reported nor rethrown.
                if (_lastKey != key) return true;
            }
            var handler = RequestFailed;
            if (handler != null)
            {
                handler(request, ex);
                return true;
            }
            // With no handler the failure is unhandled, and HandleRequest rethrows it.
            return false;
        }
    }
}
