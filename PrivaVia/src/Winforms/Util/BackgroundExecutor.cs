/*
 * Runs a parameterless callback on a background thread through a BackgroundRequester, so repeated
 * RequestExecute calls within the grace period collapse into one run. The requester's response,
 * failure and progress events are forwarded as Executed, ExecuteFailed and ProgressIndication.
 */
using System;

namespace PrivaVia.Winforms.Util
{
    public class BackgroundExecutor : IDisposable
    {
        public event ExecutedHandler Executed;
        public delegate void ExecutedHandler();

        /// <summary>
        /// The requester's failure event is subscribed only while ExecuteFailed has handlers. With
        /// none, the requester treats a failure as unhandled and rethrows it on its own thread
        /// instead of it being swallowed here.
        /// </summary>
        public event ExecuteFailedHandler ExecuteFailed
        {
            add
            {
                if (_executeFailed == null)
                    _requester.RequestFailed += _requester_RequestFailed;
                _executeFailed += value;
            }
            remove
            {
                _executeFailed -= value;
                if (_executeFailed == null)
                    _requester.RequestFailed -= _requester_RequestFailed;
            }
        }
        private event ExecuteFailedHandler _executeFailed;
        public delegate void ExecuteFailedHandler(Exception exception);

        private BackgroundRequester<object, object> _requester;

        public event BackgroundRequester<object, object>.ProgressIndicationHandler ProgressIndication;

        public delegate void Executor();


        public BackgroundExecutor(Executor execute)
        {
            _requester = new BackgroundRequester<object, object>(
                dummyRequest =>
                    {
                        execute();
                        return null;
                    }
                    );
            _requester.ResponseReady += _requester_ResponseReady;
            _requester.ProgressIndication += _requester_ProgressIndication;
        }

        public int GracePeriod
        {
            get
            {
                return _requester.GracePeriod;
            }
            set
            {
                _requester.GracePeriod = value;
            }
        }
        void _requester_ResponseReady(object request, object response)
        {
            var handler = Executed;
            if (handler != null)
                handler();
        }

        void _requester_RequestFailed(object request, Exception exception)
        {
            var handler = _executeFailed;
            if (handler != null)
                handler(exception);
        }

        void _requester_ProgressIndication(bool requestIsExecuting)
        {
            var handler = ProgressIndication;
            if (handler != null)
                handler(requestIsExecuting);
        }

        public void RequestExecute()
        {
            // A fresh object is passed on each call; its value is never used.
            _requester.Request(new object());
        }

        public void Dispose()
        {
            // Handlers are cleared before the requester is disposed, so a run still in progress
            // raises nothing through this object.
            Executed = null;
            _executeFailed = null;
            ProgressIndication = null;
            _requester.Dispose();
        }
    }
}
