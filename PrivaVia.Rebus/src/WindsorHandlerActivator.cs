using System.Collections.Generic;
using System.Threading.Tasks;
using Castle.Windsor;
using Rebus.Activation;
using Rebus.Handlers;
using Rebus.Transport;

namespace PrivaVia.Rebus
{
    /// <summary>
    /// Hands Rebus the handlers of a message that are registered in the Windsor container, and
    /// releases them when the message's transaction context is disposed.
    /// </summary>
    public class WindsorHandlerActivator : IHandlerActivator
    {
        private readonly IWindsorContainer container;

        public WindsorHandlerActivator(IWindsorContainer container)
        {
            this.container = container;
        }

        public Task<IEnumerable<IHandleMessages<TMessage>>> GetHandlers<TMessage>(TMessage message, ITransactionContext transactionContext)
        {
            var handlers = container.ResolveAll<IHandleMessages<TMessage>>();
            transactionContext.OnDisposed(_ =>
            {
                foreach (var handler in handlers)
                    container.Release(handler);
            });
            return Task.FromResult<IEnumerable<IHandleMessages<TMessage>>>(handlers);
        }
    }
}
