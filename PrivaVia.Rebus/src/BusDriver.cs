using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Utility;
using Rebus.Backoff;
using Rebus.Bus;
using Rebus.Config;
using Rebus.Handlers;
using Rebus.Persistence.InMem;
using Rebus.Pipeline;
using Rebus.Pipeline.Receive;
using Rebus.Retry;
using Rebus.Retry.Simple;
using Rebus.Routing.TypeBased;
using Rebus.Threading;
using Rebus.Time;
using Rebus.Transport;
using Rebus.Transport.InMem;

namespace PrivaVia.Rebus
{
    /// <summary>
    /// Starts and stops the process's bus. The 'rebusRouting' section names the transport, the
    /// input and error queues and the routes; the handlers are the IHandleMessages implementations
    /// registered in ObjectContainer (those of this assembly are registered on start). The bus is
    /// put in the container as IBus, ICBus and ICSyncBus. On a developer's machine the queues get
    /// the workspace prefix of RebusEndpointPrefixHelper.
    /// </summary>
    public static class BusDriver
    {
        /// <summary>
        /// Message types that a local handler of IFailed&lt;T&gt; takes over after the first-level
        /// retries; any other type goes to the error queue instead of a second-level attempt.
        /// </summary>
        public static readonly HashSet<Type> locallyHandledFailures = new HashSet<Type>();

        /// <summary>
        /// The in-memory transport's network: every bus of the process that uses it shares it.
        /// </summary>
        private static readonly InMemNetwork inMemNetwork = new InMemNetwork();

        private static IBus bus;
        private static bool forAspNet;

        public static void Start(Func<IMessageContext, IRebusUnitOfWork> unitOfWorkFactory, bool forAspNet)
        {
            if (!RebusAppSettings.EnableRebus.Value)
                return;

            BusDriver.forAspNet = forAspNet;
            var config = GetRebusRoutingConfigurationSection(true);
            var container = ObjectContainer.Instance;
            container.Register(Classes.FromAssembly(typeof(BusDriver).Assembly).IncludeNonPublicTypes()
                .BasedOn(typeof(IHandleMessages<>))
                .Unless(t => t.IsAbstract || container.Kernel.HasComponent(t.FullName))
                .WithServiceAllInterfaces().LifestyleTransient());

            var handledTypes = container.Kernel.GetAssignableHandlers(typeof(object))
                .SelectMany(h => h.ComponentModel.Services)
                .Where(s => s.IsGenericType && s.GetGenericTypeDefinition() == typeof(IHandleMessages<>))
                .Select(s => s.GetGenericArguments()[0])
                .Where(t => !t.ContainsGenericParameters)
                .Distinct().ToList();
            foreach (var failed in handledTypes.Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IFailed<>)))
                locallyHandledFailures.Add(failed.GetGenericArguments()[0]);

            if (DBHandler.DBHandlerContextFactory == null)
                DBHandler.DBHandlerContextFactory = () => MessageContext.Current != null ? new DBhandlerContextForRebus() : null;

            var prefix = RebusEndpointPrefixHelper.Prefix;
            bus = Configure.With(new WindsorHandlerActivator(container))
                .Logging(l => l.Use(new RebusLoggerFactory()))
                .Transport(t =>
                {
                    if (!string.Equals(config.transport, "InMemory", StringComparison.OrdinalIgnoreCase))
                        throw new ConfigurationErrorsException($"The Rebus transport '{config.transport}' is not available; use 'InMemory'.");
                    t.UseInMemoryTransport(inMemNetwork, prefix + config.inputQueue);
                    if (RebusAppSettings.EnableContextLogging.Value)
                        t.Decorate(c => new RebusMessageLogger(c.Get<ITransport>()));
                })
                .Serialization(s => s.Register(c => new JsonNetSerializer()))
                .Sagas(s => s.StoreInMemory())
                .Timeouts(t => t.StoreInMemory())
                .Routing(r =>
                {
                    var router = r.TypeBased();
                    foreach (RebusEndpointElement endpoint in config.endpoints)
                    {
                        var type = Type.GetType(endpoint.messages);
                        var types = type != null ? new[] { type } : typeof(BusDriver).Assembly.GetTypes().Where(x => x.Namespace == endpoint.messages);
                        foreach (var messageType in types)
                            router.Map(messageType, prefix + endpoint.endpoint);
                    }
                })
                .Errors(e => e.Register(c => new SecondLevelRetryOnlyForLocalHandlersErrorTrackerHelper(c.Get<RetryStrategySettings>(),
                    c.Get<IAsyncTaskFactory>(), c.Get<IRebusTime>(), c.Get<IExceptionLogger>(), c.Get<IExceptionInfoFactory>())))
                .Options(o =>
                {
                    o.RetryStrategy(errorQueueName: prefix + config.errorQueue, secondLevelRetriesEnabled: locallyHandledFailures.Count > 0);
                    if (RebusAppSettings.RebusBackOffTimes.Value != null)
                        o.SetBackoffTimes(RebusAppSettings.RebusBackOffTimes.Value);
                    o.Decorate<IPipeline>(c => new PipelineStepInjector(c.Get<IPipeline>())
                        .OnReceive(new UnitOfWorkStep(unitOfWorkFactory), PipelineRelativePosition.Before, typeof(DispatchIncomingMessageStep)));
                })
                .Start();

            if (!container.Kernel.HasComponent(typeof(IBus)))
                container.Register(Component.For<IBus>().UsingFactoryMethod(() => bus, managedExternally: true).LifestyleTransient());
            if (!container.Kernel.HasComponent(typeof(ICBus)))
                container.Register(Component.For<ICBus>().UsingFactoryMethod(() => new CBus(bus)).LifestyleTransient());
            if (!container.Kernel.HasComponent(typeof(ICSyncBus)))
                container.Register(Component.For<ICSyncBus>().UsingFactoryMethod(() => new CSyncBus(bus.Advanced.SyncBus)).LifestyleTransient());

            // Replies and commands come by route; events come only to a subscriber.
            foreach (var messageType in handledTypes.Where(t => !t.IsGenericType || t.GetGenericTypeDefinition() != typeof(IFailed<>)))
                bus.Advanced.SyncBus.Subscribe(messageType);
        }

        public static void Stop()
        {
            bus?.Dispose();
            bus = null;
        }

        /// <summary>
        /// The items of the current HTTP request when the bus was started for ASP.NET and a request
        /// is being served; null otherwise.
        /// </summary>
        public static IDictionary GetHttpContextItems()
        {
            return forAspNet ? System.Web.HttpContext.Current?.Items : null;
        }

        public static RebusRoutingConfigurationSection GetRebusRoutingConfigurationSection(bool throwIfMissing)
        {
            var section = ConfigurationManager.GetSection(RebusRoutingConfigurationSection.SectionName) as RebusRoutingConfigurationSection;
            if (section == null && throwIfMissing)
                throw new ConfigurationErrorsException($"The configuration file has no '{RebusRoutingConfigurationSection.SectionName}' section.");
            return section;
        }

        /// <summary>
        /// Runs each received message inside a unit of work from the factory: committed when the
        /// handlers succeed, rolled back when one throws, cleaned up either way.
        /// </summary>
        private class UnitOfWorkStep : IIncomingStep
        {
            private readonly Func<IMessageContext, IRebusUnitOfWork> factory;

            public UnitOfWorkStep(Func<IMessageContext, IRebusUnitOfWork> factory)
            {
                this.factory = factory;
            }

            public async Task Process(IncomingStepContext context, Func<Task> next)
            {
                var messageContext = MessageContext.Current;
                var unitOfWork = factory(messageContext);
                try
                {
                    await next();
                    unitOfWork.Commit(messageContext);
                }
                catch
                {
                    unitOfWork.Rollback(messageContext);
                    throw;
                }
                finally
                {
                    unitOfWork.Cleanup(messageContext);
                }
            }
        }
    }
}
