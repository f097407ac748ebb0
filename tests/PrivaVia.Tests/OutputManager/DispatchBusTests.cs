using System.Collections.Specialized;
using System.Threading.Tasks;
using DigitalMail.Messages;
using OutputManager.Messages;
using PrivaVia.Castle;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using Rebus.Bus;
using Rebus.Handlers;
using Xunit;

namespace PrivaVia.Tests.OutputManager
{
    /// <summary>
    /// The digital mail and remote print requests as the server publishes them, served by DigitalMail.Server's and OutputManager.Server's
    /// handlers on the server's bus (in-memory transport), the replies coming back to the server's reply
    /// handlers. Without SQL Server the request handlers stop at their first database read (the
    /// system user), so the replies carry that failure.
    /// </summary>
    [Collection("AppSettingsProvider")]
    public class DispatchBusTests : IDisposable
    {
        /// <summary>
        /// Registered before the bus first starts (TestSetup), so it sees each reply before the server's handler (which throws without a database).
        /// </summary>
        public class ReplyCatcher : IHandleMessages<SendToDigitalMailReply>, IHandleMessages<SendToRemotePrintReply>
        {
            public static TaskCompletionSource<SendToDigitalMailReply> DigitalMail = new TaskCompletionSource<SendToDigitalMailReply>();
            public static TaskCompletionSource<(SendToRemotePrintReply, DateTime)> RemotePrint = new TaskCompletionSource<(SendToRemotePrintReply, DateTime)>();
            public Task Handle(SendToDigitalMailReply reply) { DigitalMail.TrySetResult(reply); return Task.CompletedTask; }
            public Task Handle(SendToRemotePrintReply reply) { RemotePrint.TrySetResult((reply, DateTime.Now)); return Task.CompletedTask; }
        }

        public DispatchBusTests()
        {
            // The server's database setting, with no SQL Server behind it; the handlers keep their own transactions.
            AppSettingsProvider.Initialize(new NameValueCollection { ["connectionString"] = "Data Source=localhost;Initial Catalog=F2;Integrated Security=True;Connect Timeout=1" });
            BusDriver.Start(context => new RebusUnitOfWorkForDBHandler(RebusTransactionHandlingType.ManualTransactionHandlingInMessageHandlers, context), false);
        }

        public void Dispose()
        {
            BusDriver.Stop();
            AppSettingsProvider.Initialize(new NameValueCollection());
        }

        [Fact]
        public void A_published_digital_mail_request_is_served_and_its_failure_replied_for_the_dossier_and_dispatch()
        {
            ObjectContainer.Resolve<IBus>().Publish(new SendToDigitalMailArgs(42, "001067-7-1234", 1067, null)).Wait();

            Assert.True(ReplyCatcher.DigitalMail.Task.Wait(20000));
            var reply = ReplyCatcher.DigitalMail.Task.Result;
            Assert.Equal(42, reply.DossierNodeId);
            Assert.Equal("001067-7-1234", reply.DispatchId);
            Assert.False(reply.Success);
            Assert.False(string.IsNullOrEmpty(reply.Message));
        }

        [Fact]
        public void A_delayed_remote_print_request_waits_on_the_bus_until_its_time_then_its_failure_is_replied()
        {
            var args = new SendToRemotePrintArgs(7, "7:1234-2", ContextType.StralforsConnect, PostalType.Economique,
                ChannelSelectionType.PostalMail, TimeSpan.FromSeconds(2), Guid.NewGuid());
            ObjectContainer.Resolve<IBus>().Publish(args).Wait();

            Assert.True(ReplyCatcher.RemotePrint.Task.Wait(20000));
            var (reply, receivedAt) = ReplyCatcher.RemotePrint.Task.Result;
            Assert.True(receivedAt >= args.DelayUntil);
            Assert.Equal(7, reply.DossierNodeId);
            Assert.Equal("7:1234-2", reply.DispatchId);
            Assert.Equal(ContextType.StralforsConnect, reply.Context);
            Assert.True(reply.WasSentWithDelay);
            Assert.False(reply.Success);
            Assert.Null(reply.MessageSentTime);
        }
    }
}
