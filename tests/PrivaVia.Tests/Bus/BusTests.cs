/*
 * A static constructor registers the assembly's handler classes in the container once. Each test
 * then gets its own bus, started in the constructor and stopped in Dispose. Handlers and the saga
 * report back through static counters and TaskCompletionSources, which the tests wait on for up to
 * ten seconds. The three tests cover delivery inside a unit of work, retry counts for plain,
 * NoRetry and saga-handled failures, and a cache clear carried from one cache instance to another.
 */
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using PrivaVia.Caching;
using PrivaVia.Castle;
using PrivaVia.Rebus;
using PrivaVia.Rebus.CacheSynchronizer;
using PrivaVia.Rebus.Messages;
using PrivaVia.Utility;
using Rebus.Handlers;
using Rebus.Pipeline;
using Xunit;

namespace PrivaVia.Tests.Bus
{
    /// <summary>
    /// The bus as the server starts it (BusDriver, the routing section of App.config, the handlers in
    /// ObjectContainer), on Rebus' in-memory transport.
    /// </summary>
    public class BusTests : IDisposable
    {
        public class PingCommand { public string Text { get; set; } }
        public class BrokenCommand { }
        public class BrokenNoRetryCommand { }
        /// <summary>
        /// Derives from GatewayMessage so that FlakySaga, a MessageGatewaySaga, can take it.
        /// </summary>
        public class FlakyMessage : GatewayMessage { public string Text { get; set; } }

        public class PingHandler : IHandleMessages<PingCommand>
        {
            /// <summary>
            /// Static, because the handler is registered as transient and a new instance can serve
            /// each message. TrySetResult ignores a second delivery instead of throwing.
            /// </summary>
            public static TaskCompletionSource<string> Received = new TaskCompletionSource<string>();
            public Task Handle(PingCommand message) { Received.TrySetResult(message.Text); return Task.CompletedTask; }
        }

        public class BrokenHandler : IHandleMessages<BrokenCommand>
        {
            /// <summary>
            /// Incremented with Interlocked because the bus may call handlers on several worker
            /// threads.
            /// </summary>
            public static int Calls;
            public Task Handle(BrokenCommand message) { Interlocked.Increment(ref Calls); throw new InvalidOperationException("broken"); }
        }

        /// <summary>
        /// The test expects this attribute to limit the failing message to a single handler call.
        /// </summary>
        [NoRetry]
        public class BrokenNoRetryHandler : IHandleMessages<BrokenNoRetryCommand>
        {
            public static int Calls;
            public Task Handle(BrokenNoRetryCommand message) { Interlocked.Increment(ref Calls); throw new InvalidOperationException("broken"); }
        }

        public class FlakySaga : MessageGatewaySaga<FlakySaga, FlakyMessage>
        {
            public static int Calls;
            public static TaskCompletionSource<int> Done = new TaskCompletionSource<int>();
            /// <summary>
            /// With one 100 ms timeout, the test expects the failing first call to get exactly one
            /// more attempt, so Done receives 2.
            /// </summary>
            protected override TimeSpan[] Timeouts => new[] { TimeSpan.FromMilliseconds(100) };
            protected override Task HandleWithRetry(FlakyMessage message)
            {
                if (Interlocked.Increment(ref Calls) == 1) throw new InvalidOperationException("first try fails");
                Done.TrySetResult(Calls);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Handed to BusDriver.Start as the unit-of-work factory. Its Commit completes Committed,
        /// which the first test waits on.
        /// </summary>
        class CountingUnitOfWork : IRebusUnitOfWork
        {
            public static TaskCompletionSource<bool> Committed = new TaskCompletionSource<bool>();
            public void Commit(IMessageContext context) => Committed.TrySetResult(true);
            public void Rollback(IMessageContext context) { }
            public void Cleanup(IMessageContext context) { }
        }

        /// <summary>
        /// Registers every class in this assembly based on IHandleMessages&lt;&gt; as a transient
        /// component under all its interfaces, so the bus can resolve the handlers above.
        /// </summary>
        static BusTests()
        {
            ObjectContainer.Instance.Register(Classes.FromAssemblyContaining<BusTests>().BasedOn(typeof(IHandleMessages<>))
                .WithServiceAllInterfaces().LifestyleTransient());
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts a bus whose message
        /// contexts each get a CountingUnitOfWork.
        /// </summary>
        public BusTests() => BusDriver.Start(context => new CountingUnitOfWork(), false);

        public void Dispose() => BusDriver.Stop();

        [Fact]
        public void A_sent_command_reaches_its_handler_in_the_container_inside_a_unit_of_work()
        {
            ObjectContainer.Resolve<ICBus>().Send(new PingCommand { Text = "ping" }).Wait();

            Assert.True(PingHandler.Received.Task.Wait(10000));
            Assert.Equal("ping", PingHandler.Received.Task.Result);
            Assert.True(CountingUnitOfWork.Committed.Task.Wait(10000));
        }

        [Fact]
        public void The_retry_saga_retries_a_failed_message_and_NoRetry_handlers_are_not_retried()
        {
            var bus = ObjectContainer.Resolve<ICBus>();
            bus.Send(new FlakyMessage { Text = "x" }).Wait();
            bus.Send(new BrokenNoRetryCommand()).Wait();
            bus.Send(new BrokenCommand()).Wait();

            Assert.True(FlakySaga.Done.Task.Wait(10000));
            Assert.Equal(2, FlakySaga.Done.Task.Result);
            // Polls for up to ten seconds until BrokenHandler has five calls. It then waits 300 ms
            // more so that any extra delivery would still show in the count.
            for (var i = 0; i < 100 && Volatile.Read(ref BrokenHandler.Calls) < 5; i++) Thread.Sleep(100);
            Thread.Sleep(300);
            Assert.Equal(5, BrokenHandler.Calls);
            Assert.Equal(1, BrokenNoRetryHandler.Calls);
        }

        [Fact]
        public void A_cache_cleared_on_one_instance_is_cleared_on_the_other()
        {
            // Two caches with the same name stand for one cache held by two instances. Registering
            // both on the sync bus lets a clear on one reach the other.
            var here = new NoCache("bus-tests");
            var there = new NoCache("bus-tests");
            var clearedThere = new TaskCompletionSource<bool>();
            // Subscribed before registration so that no clear message can arrive unobserved.
            there.CacheCleared += (s, e) => clearedThere.TrySetResult(true);
            CacheSynchronizer.RegisterCache(there, ObjectContainer.Resolve<ICSyncBus>());
            CacheSynchronizer.RegisterCache(here, ObjectContainer.Resolve<ICSyncBus>());

            here.Clear();

            Assert.True(clearedThere.Task.Wait(10000));
        }
    }
}
