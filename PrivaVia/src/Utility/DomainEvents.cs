/*
 * Dispatches domain events to two kinds of handler: types registered in DependencyContainer, found
 * by scanning assemblies for IDomainEventHandler<T> implementations, and callbacks registered in
 * code on the current thread. Raise runs the container's handlers first, then the thread's
 * matching callbacks, and runs neither while the thread is inside a RunWithoutDomainEvents scope.
 * Callback lists and the suppression counter are per thread, while the set of scanned assemblies
 * is shared by all threads. RegisterAllEventHandlers needs a container to be set first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PrivaVia.Log;

namespace PrivaVia.Utility 
{
    public static class DomainEvents
    {
        private static ILog _logger = LogManager.GetLogger(typeof(DomainEvents));
        
        /// <summary>
        /// Per-thread callback list: a callback registered on one thread is never invoked by Raise
        /// on another. It stays null until the first registration on that thread.
        /// </summary>
        [ThreadStatic]
        static List<Delegate> Actions;
        
        /// <summary>
        /// Holds assembly full names, so each assembly is scanned at most once per process.
        /// </summary>
        static HashSet<string> _scannedAssemblies = new HashSet<string>();
        
        /// <summary>
        /// Per-thread nesting depth of suppression scopes. Raise does nothing while it is above
        /// zero, so nested scopes all have to be disposed before events flow again.
        /// </summary>
        [ThreadStatic]
        static int _doNotHandle;
        
        /// <summary>
        /// Each read creates a new scope and increments the counter at once, so the result should
        /// be disposed, typically in a using block, or events stay suppressed on this thread.
        /// </summary>
        public static IDisposable RunWithoutDomainEvents {
            get {
                return new RunWithoutDomainEventsClass();
            }
        }
        
        class RunWithoutDomainEventsClass : IDisposable
        {
            private bool _disposed;

            public RunWithoutDomainEventsClass() {
                _doNotHandle++;
            }
            
            public void Dispose() {
                // Guards against a second Dispose decrementing the counter twice and ending an
                // outer scope early.
                if (_disposed) return;
                _disposed = true;
                _doNotHandle--;
            }
        }
        
        public static void Register<T>(Action<T> callback) where T : IDomainEvent
        {
            if (Actions == null)
                Actions = new List<Delegate>();

            Actions.Add(callback);
        }

        /// <summary>
        /// Disposing the returned handle removes the callback from the list that was current when
        /// it was registered. After ClearCallbacks that list is no longer the thread's list, so
        /// disposal leaves the new list untouched.
        /// </summary>
        public static IDisposable RegisterScopedAction<T>(Action<T> callback) where T : IDomainEvent
        {
            if (Actions == null)
                Actions = new List<Delegate>();

            Actions.Add(callback);

            return new DisposableRegistration<T>(callback, Actions);
        }
        
        class DisposableRegistration<T> : IDisposable where T : IDomainEvent
        {
            private Action<T> Callback;
            private List<Delegate> Actions;

            public DisposableRegistration(Action<T> callback, List<Delegate> actions)
            {
                Callback = callback;
                Actions = actions;
            }

            void IDisposable.Dispose()
            {
                // List.Remove drops only the first equal delegate, so a callback registered twice
                // still runs once after one disposal.
                Actions.Remove(Callback);
            }
        }

        public static void ClearCallbacks() {
            Actions = null;
        }

        public static void Raise<T>(T args) where T : IDomainEvent
        {
            // Suppression skips both container handlers and callbacks.
            if (_doNotHandle > 0) return;

            if (DependencyContainer.Container != null)
            {
                foreach (var handler in DependencyContainer.ResolveAll<IDomainEventHandler<T>>())
                {
                    handler.Handle(args);
                }
            }

            if (Actions != null)
            {
                foreach (var handler in Actions)
                {
                    // Only entries of type Action<T> for this event type are invoked. Callbacks
                    // registered for other event types share the list and are skipped.
                    if(handler is Action<T>)
						(handler as Action<T>)(args);
				}
            }
        }

        /// <summary>
        /// Throws ArgumentNullException when no container exists. Each interface found on a handler
        /// type gets its own registration, keyed by interface name plus type name, so a type
        /// handling two events is registered twice.
        /// </summary>
        public static void RegisterAllEventHandlers(IEnumerable<Assembly> assemblies)
        {
            if (DependencyContainer.Container == null)
                throw new ArgumentNullException("No container has yet been registered for DomainEvents");

            _logger.Info("Scanning assemblies for domain event handlers");
            foreach (var asm in assemblies)
            {
                if (!_scannedAssemblies.Contains(asm.FullName))
                {
                    // The name is recorded before GetTypes runs, so an assembly whose types fail
                    // to load is not retried on a later call.
                    _scannedAssemblies.Add(asm.FullName);
                    try
                    {
                        _logger.DebugFormat("Scanning types in assembly '{0}'", asm.FullName);
                        foreach (var t in asm.GetTypes())
                        {
                            foreach (var iface in GetDomainEventHandlerInterfaces(t))
                            {
                                _logger.DebugFormat("Registering domain event handler {0} for {1}", t, iface);

                                DependencyContainer.AddComponent(
                                    iface.ToString() + t.ToString(),
                                    iface,
                                    t);
                            }
                        }
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // GetTypes throws before the loop starts, so nothing from the failing
                        // assembly is registered. Only the loader errors are logged.
                        _logger.Error("Error occured during dependency resolver initialization", ex);
                        foreach (var le in ex.LoaderExceptions)
                            _logger.Error("Got loader exception", le);
                    }
                }
            }
        }

        /// <summary>
        /// For a concrete type, yields each single-argument generic interface whose argument is an
        /// IDomainEvent that the type also handles via IDomainEventHandler&lt;&gt;. For example, H
        /// : IDomainEventHandler&lt;OrderPlaced&gt;, IComparable&lt;H&gt; yields only the handler
        /// interface, because H is not an event.
        /// </summary>
        private static IEnumerable<Type> GetDomainEventHandlerInterfaces(Type t)
        {
            //Skip abstract classes
            if (t.IsAbstract)
                yield break;

            foreach (var i in t.GetInterfaces())
                if (i.IsGenericType)
                {
                    var args = i.GetGenericArguments();
                    if (args.Length == 1)
                        if (typeof(IDomainEvent).IsAssignableFrom(args[0]))
                        {
                            var interfaceType = typeof(IDomainEventHandler<>).MakeGenericType(args);
                            if (interfaceType.IsAssignableFrom(t))
                                yield return i;
                        }
                }
            
        }

     }
}
