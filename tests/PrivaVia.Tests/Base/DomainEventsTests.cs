/*
 * Checks that raised domain events reach two kinds of listener: the handlers registered from the
 * assembly and the callbacks registered for a using scope. It also checks that suppression scopes
 * stop events from reaching either kind.
 */
using PrivaVia.Castle;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Base
{
    public class DomainEventsTests
    {
        public class SomethingHappened : IDomainEvent { public int Value; }

        public class SomethingHappenedHandler : IDomainEventHandler<SomethingHappened>
        {
            internal static readonly List<int> Handled = new List<int>();
            public void Handle(SomethingHappened e) { Handled.Add(e.Value); }
        }

        [Fact]
        public void Raised_events_reach_the_registered_handlers_and_callbacks_unless_suppressed()
        {
            DependencyContainer.Container = ObjectContainer.PrivaViaInstance;
            DomainEvents.RegisterAllEventHandlers(new[] { typeof(DomainEventsTests).Assembly });
            var callbacks = new List<int>();

            using (DomainEvents.RegisterScopedAction<SomethingHappened>(e => callbacks.Add(e.Value)))
            {
                DomainEvents.Raise(new SomethingHappened { Value = 1 });
                using (DomainEvents.RunWithoutDomainEvents)
                    DomainEvents.Raise(new SomethingHappened { Value = 2 });
            }
            // After the scope ends the callback is gone, so 3 reaches only the registered handler;
            // 2 was suppressed for both.
            DomainEvents.Raise(new SomethingHappened { Value = 3 });

            Assert.Equal(new[] { 1, 3 }, SomethingHappenedHandler.Handled);
            Assert.Equal(new[] { 1 }, callbacks);
        }

        [Fact]
        public void Events_stay_suppressed_until_the_outer_of_two_nested_scopes_ends()
        {
            var callbacks = new List<int>();
            using (DomainEvents.RegisterScopedAction<SomethingHappened>(e => callbacks.Add(e.Value)))
            {
                using (DomainEvents.RunWithoutDomainEvents)
                {
                    using (DomainEvents.RunWithoutDomainEvents)
                        DomainEvents.Raise(new SomethingHappened { Value = 1 });
                    // Ending the inner suppression scope does not lift suppression while the outer
                    // one is still open, so 2 is dropped too.
                    DomainEvents.Raise(new SomethingHappened { Value = 2 });
                }
                DomainEvents.Raise(new SomethingHappened { Value = 3 });
            }

            // Only 3, raised after both suppression scopes closed, reaches the callback.
            Assert.Equal(new[] { 3 }, callbacks);
        }
    }
}
