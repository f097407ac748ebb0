/*
 * Each helper first registers the Catcher as the default handler of three message types, once per
 * domain. It then starts the bus, triggers one piece of server work and takes the first caught
 * message of the expected type. The bus is stopped again whether or not a message came. The fields
 * of that message go back as strings to the test class, which compares them with the values that
 * were put in. The Catcher and its collection are static per domain, so the helpers share them.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Server.Chat.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Chat.InternalMessages;
using PrivaVia.Cabinet.Server.Server.F2Manager;
using WebPushAction = PrivaVia.Cabinet.Server.Server.TaskManagement.WebPushAction;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Messages;
using PrivaVia.Castle;
using PrivaVia.F2.Messages.F2Manager;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Chat;
using PrivaVia.Rebus;
using PrivaVia.Tests.Web;
using PrivaVia.Utility;
using Rebus.Bus;
using Rebus.Handlers;
using Xunit;
using Component = Castle.MicroKernel.Registration.Component;

namespace PrivaVia.Tests.Server
{
    /// <summary>
    /// Work that the server raises or queues, followed on its bus (in-memory transport, the server's routing) to the
    /// message that carries it on. Without SQL Server the server's own handlers of those messages stop at their first
    /// database read, so the messages are caught before them.
    /// </summary>
    public partial class ServerCoreTests
    {
        public partial class ServerInDomain
        {
            /// <summary>Registered as the default, so that it sees each message before the server's handlers.</summary>
            public class Catcher : IHandleMessages<HandleFullChatCreatedCommand>, IHandleMessages<F2ManagerCaseParticipantsUpdatedEvent>, IHandleMessages<HandleWebPushAsyncResponseCommand>
            {
                /// <summary>
                /// Static, because the Catcher is transient and each message may get a new
                /// instance. Messages stay here across helper calls until they are consumed.
                /// </summary>
                public static readonly BlockingCollection<object> Received = new BlockingCollection<object>();
                public Task Handle(HandleFullChatCreatedCommand message) { Received.Add(message); return Task.CompletedTask; }
                public Task Handle(F2ManagerCaseParticipantsUpdatedEvent message) { Received.Add(message); return Task.CompletedTask; }
                public Task Handle(HandleWebPushAsyncResponseCommand message) { Received.Add(message); return Task.CompletedTask; }
            }

            /// <summary>
            /// The first message of type T is consumed. Any message of another type taken before it
            /// is removed from Received and lost.
            /// </summary>
            private static T Caught<T>(Action start)
            {
                // The component is registered by name only on the first call in the domain, so
                // later calls do not add it again.
                if (!ObjectContainer.Instance.Kernel.HasComponent(nameof(Catcher)))
                    ObjectContainer.Instance.Register(Component.For<IHandleMessages<HandleFullChatCreatedCommand>, IHandleMessages<F2ManagerCaseParticipantsUpdatedEvent>, IHandleMessages<HandleWebPushAsyncResponseCommand>>()
                        .ImplementedBy<Catcher>().Named(nameof(Catcher)).IsDefault().LifestyleTransient());
                BusDriver.Start(context => new RebusUnitOfWorkForDBHandler(RebusTransactionHandlingType.ManualTransactionHandlingInMessageHandlers, context), false);
                try
                {
                    start();
                    // The token cancels after 20000 ms. If no T has arrived by then, the
                    // enumeration throws OperationCanceledException instead of blocking forever.
                    return Catcher.Received.GetConsumingEnumerable(new CancellationTokenSource(20000).Token).OfType<T>().First();
                }
                finally
                {
                    // Stopping the bus in finally lets the next helper start it again, even after
                    // a timeout or a failed start.
                    BusDriver.Stop();
                }
            }

            public string[] CreateChat()
            {
                var chat = new ChatDTO { Chat = new F2Chat { Id = 7, Title = "Budget" } };
                // The domain event carries chat 7 "Budget" and user staff 5. The test expects
                // exactly these three values back as "7", "Budget", "5".
                var command = Caught<HandleFullChatCreatedCommand>(() => DomainEvents.Raise(new FullChatCreatedDomainEvent(new EsdhUserInfo { StaffId = 5 }, chat)));
                return new[] { command.Chat.Chat.Id.ToString(), command.Chat.Chat.Title, command.CurrentUser.StaffId.ToString() };
            }

            public string[] ChangeMeetingParticipants()
            {
                // The test expects MeetingId 22 and CaseNodeId 11 back, so 11 arrives as the case
                // node and 22 as the meeting.
                var e = Caught<F2ManagerCaseParticipantsUpdatedEvent>(() => DomainEvents.Raise(new F2ManagerCaseParticipantsChangedDomainEvent(null, 11, 22, new[] { 3, 4 })));
                // Sorting the ids makes the joined text "3,4", whatever order the event lists them
                // in.
                return new[] { e.MeetingId.ToString(), e.CaseNodeId.ToString(), string.Join(",", e.ParticipantsToNotifyDocIds.OrderBy(id => id)) };
            }

            public string[] PushAsync(string url)
            {
                // The Catcher does not handle the start command, so it reaches the server's
                // handler. The test shows that this handler posts RequestArgs to Url and sends on
                // the response the Catcher catches.
                var command = Caught<HandleWebPushAsyncResponseCommand>(() => ObjectContainer.Resolve<IBus>().Advanced.SyncBus.Send(new StartWebPushAsyncActionCommand
                {
                    RequestingUserStaffId = 5, CaseNodeId = 11, TaskId = 12, ActionId = 13, Url = url,
                    RequestArgs = new WebPushAction.WebPushActionRequest { CaseId = 11, TaskId = 12, ActionKey = "fetch" }
                }));
                // Single throws unless the response has exactly one input; the test's receiver
                // returns one, Amount.
                var input = command.Response.Inputs.Single();
                return new[] { command.ActionId.ToString(), command.Response.Success.ToString(), command.Response.Message, input.Name + "=" + input.Value };
            }
        }

        [Fact]
        public void A_created_chat_is_handed_to_the_servers_queue_for_the_push_to_its_participants()
        {
            Assert.Equal(new[] { "7", "Budget", "5" }, server.CreateChat());
        }

        [Fact]
        public void Changed_meeting_participants_of_a_case_are_published_to_F2_Manager()
        {
            Assert.Equal(new[] { "22", "11", "3,4" }, server.ChangeMeetingParticipants());
        }

        [Fact]
        public void An_asynchronous_web_push_is_posted_to_its_receiver_and_the_response_is_handed_on_to_be_applied()
        {
            // The receiver answers every request with this JSON, and the helper's result mirrors
            // its Success, Message and single input.
            using var receiver = new LocalServer((request, body) => ("application/json", "{\"Success\":true,\"Message\":\"Fetched\",\"Inputs\":[{\"Name\":\"Amount\",\"Value\":42}]}"));

            Assert.Equal(new[] { "13", "True", "Fetched", "Amount=42" }, server.PushAsync(receiver.BaseUrl + "push"));
            // LastBody is the request body the receiver got. It holds the serialized RequestArgs,
            // including its ActionKey.
            Assert.Contains("\"ActionKey\":\"fetch\"", receiver.LastBody);
        }
    }
}
