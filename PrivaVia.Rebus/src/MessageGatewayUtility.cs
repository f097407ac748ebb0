using System;

using PrivaVia.Castle;
using PrivaVia.Utility;

using Rebus.Bus;

using PrivaVia.Rebus.Messages;

namespace PrivaVia.Rebus
{
    public static class MessageGatewayUtility
    {
        static public void ResetGateway(string id)
        {
            // Needs the container to hold an IBus.
            var bus = ObjectContainer.Instance.Resolve<IBus>();
            // id must be a Guid string, such as the gateway process ID logged on fatal errors;
            // otherwise the Guid constructor throws.
            var command = new ResetGatewayProcessingCommand() { SagaId = new Guid(id) };
            // Wait for the send to finish so that errors surface before the message is printed.
            bus.Send(command).GetAwaiter().GetResult();
            Console.WriteLine("Send request for restting gateway saga ID {0}. Ok.", id);
        }
    }
}
