/*
 * Runs queued actions one at a time on a single thread-pool worker, and lets each action decide
 * whether it replaces others, duplicates them or must wait. Callers enqueue or dequeue under a
 * shared lock and pulse the worker. The worker waits on that lock until an action is allowed,
 * marks it as current so later enqueues can cancel it, and runs its delegate outside the lock. It
 * reports progress and failures through events. The non-generic ActionQueue wraps plain delegates
 * in actions that never replace, duplicate or wait, which gives a simple FIFO queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PrivaVia.Log;

namespace PrivaVia.Winforms.Util
{
    public class ActionQueue<TAction> : IDisposable where TAction : ActionQueue<TAction>.QueuedAction
    {
        private static ILog _logger = LogManager.GetLogger(typeof(ActionQueue));

        public event ActionFailedHandler ActionFailed;
        public delegate void ActionFailedHandler(TAction action, Exception ex);

        public event ProgressIndicationHandler ProgressIndication;
        public delegate void ProgressIndicationHandler(bool isWorking);

        /// <summary>
        /// Cancellation is cooperative: RequestCancellation only sets Cancelled, and the action's
        /// delegate must check that flag to stop early.
        /// </summary>
        public abstract class QueuedAction
        {
            public abstract bool IsRedundantTo(TAction other);
            public abstract bool Replaces(TAction other);
            public abstract bool IsAllowedNow { get; }
            public bool Cancelled { get; protected set; }

            /// <summary>
            /// The delegate receives its own action, so while running it can read Cancelled and any
            /// data the subclass carries.
            /// </summary>
            public Action<TAction> Action { get; set; }

            public virtual void RequestCancellation()
            {
                Cancelled = true;
            }
        }

        protected List<TAction> _queue = new List<TAction>();
        private TAction _currentAction = null;
        private object _lockObject = new object();
        private bool _stopped = false;
        private bool _started = false;
        /// <summary>
        /// When set, the worker takes queued actions even if IsAllowedNow is false; the flag is
        /// cleared once the queue becomes empty.
        /// </summary>
        private bool _isProcessingDisallowedActions = false;

        public ActionQueue(bool autostart)
        {
            if (autostart)
                Start();
        }

        public void Start()
        {
            lock (_lockObject)
            {
                // Starting after Dispose, or starting twice, throws, so only one worker ever
                // consumes the queue.
                if (_stopped) throw new ObjectDisposedException("ActionQueue");
                if (_started) throw new InvalidOperationException("ActionQueue is already started");
                ThreadPool.QueueUserWorkItem(state => ProcessQueue());
                _started = true;
            }
        }

        public ActionQueue() : this(true)
        {
            // This constructor enables implicit initalization for backward compatibility.
        }

        public virtual void EnqueueAction(TAction action)
        {
            if (_stopped) throw new ObjectDisposedException("ActionQueue");

            lock (_lockObject)
            {
                // An action that replaces the running one asks it to cancel; the running action is
                // not interrupted.
                if (_currentAction != null && action.Replaces(_currentAction)) _currentAction.RequestCancellation();

                // Replaced items are dropped before the redundancy check, so a newer action that
                // both replaces and matches an older one takes its place.
                _queue.RemoveAll(item => action.Replaces(item));

                // Redundant actions are discarded silently, and only an actual addition wakes the
                // worker.
                if (!_queue.Any(item => action.IsRedundantTo(item)))
                {
                    _queue.Add(action);
                    Monitor.Pulse(_lockObject);
                }
            }
        }

        public virtual void DequeueAction(TAction action)
        {
            if (_stopped) throw new ObjectDisposedException("ActionQueue");

            lock (_lockObject)
            {
                // Matching uses reference equality, so only the same instance is cancelled or
                // removed.
                if (_currentAction != null && action == _currentAction) _currentAction.RequestCancellation();
                _queue.Remove(action);
            }
        }


        /// <summary>
        /// Makes the worker drain every queued action regardless of IsAllowedNow until the queue
        /// next empties.
        /// </summary>
        public void ProcessDisallowedActions()
        {
            lock (_lockObject)
            {
                _isProcessingDisallowedActions = true;
                Monitor.Pulse(_lockObject);
            }
        }

        /// <summary>
        /// The worker checks the flag only between actions. Dispose does not cancel the running
        /// action, but it wakes a waiting worker.
        /// </summary>
        public void Dispose()
        {
            lock (_lockObject)
            {
                _stopped = true;
                Monitor.Pulse(_lockObject);
            }
        }

        /// <summary>
        /// If an action throws and no ActionFailed handler is attached, the exception is logged and
        /// rethrown, which ends this loop. With a handler attached, processing continues with the
        /// next action.
        /// </summary>
        private void ProcessQueue()
        {
            while (!_stopped)
            {
                TAction action = WaitForAction();
                if (action == null) break;
                // Progress events are raised on the worker thread, not on the caller's thread.
                OnProgressIndication(true);
                lock (_lockObject)
                {
                    // Set under the lock so that EnqueueAction and DequeueAction can see and
                    // cancel the running action.
                    _currentAction = action;
                }
                try
                {
                    action.Action(action);
                }
                catch (Exception ex)
                {
                    // if Error is not handled, stop processing actions.
                    if (!DoActionFailed(action, ex))
                    {
                        _logger.Error("Unhandled exception in ActionQueue - will stop processing. Handle ActionFailed event to avoid this.", ex);
                        throw;
                    }
                }
                finally
                {
                    lock (_lockObject)
                    {
                        _currentAction = null;
                    }
                    OnProgressIndication(false);
                }
            }
        }

        private void OnProgressIndication(bool isWorking)
        {
            var handler = ProgressIndication;
            if (handler != null)
                handler(isWorking);
        }

        private TAction WaitForAction()
        {
            lock (_lockObject)
            {
                TAction action;
                // Monitor.Wait releases the lock while sleeping, and each Pulse from an enqueue,
                // ProcessDisallowedActions or Dispose repeats the check. An action that is not
                // allowed now stays queued until a later pulse finds it allowed.
                while ((action = GetAction()) == null && !_stopped)
                    Monitor.Wait(_lockObject);

                // When the wait ended because of Dispose, action may be null, and the caller
                // treats null as the signal to exit.
                _queue.Remove(action);

                if (_queue.Count == 0)
                    _isProcessingDisallowedActions = false;

                return action;
            }
        }

        private TAction GetAction()
        {
            // Both branches take the earliest matching item, so enqueue order is kept among
            // eligible actions.
            if (_isProcessingDisallowedActions)
                return _queue.FirstOrDefault();
            else
                return _queue.FirstOrDefault(item => item.IsAllowedNow);
        }

        private bool DoActionFailed(TAction action, Exception ex)
        {
            var actionFailedHandler = ActionFailed;
            // Any subscriber counts as handling the failure.
            bool handled = (actionFailedHandler != null);
            if (handled) actionFailedHandler(action, ex);
            return handled;
        }
    }

    // The DefaultAction implementation enables backward compatibility for the original ActionQueue interface.
    public class ActionQueue : ActionQueue<ActionQueue.DefaultAction>
    {
        public ActionQueue()
        { }
        public ActionQueue(bool autostart) : base(autostart)
        { }

        public void EnqueueAction(Action action)
        {
            // Wraps the parameterless delegate so that it fits Action<DefaultAction>.
            Action<DefaultAction> wrappedAction = (defaultAction) => { action(); };
            base.EnqueueAction(new DefaultAction() { Action = wrappedAction });
        }

        /// <summary>
        /// Never redundant, never replacing and always allowed, so plain actions run in enqueue
        /// order and none is dropped. RequestCancellation does nothing, so Cancelled stays false.
        /// </summary>
        public class DefaultAction : ActionQueue<DefaultAction>.QueuedAction
        {
            public override bool IsRedundantTo(DefaultAction other)
            {
                return false;
            }

            public override bool IsAllowedNow
            {
                get { return true; }
            }

            public override bool Replaces(DefaultAction other)
            {
                return false;
            }

            public override void RequestCancellation()
            { }
        }
    }
}
