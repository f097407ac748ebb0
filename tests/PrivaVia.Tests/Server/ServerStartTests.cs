using System;
using System.Configuration;
using System.IO;
using System.Linq;
using PrivaVia.Cabinet.Server;
using PrivaVia.Castle;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Server
{
    public class ServerStartTests
    {
        public const string DomainName = "PrivaVia.Server start";

        /// <summary>
        /// The start as the server program runs it, in a domain of its own with the server's settings, so that its
        /// statics, container and bus stay apart from the other tests.
        /// </summary>
        public class ServerStart : MarshalByRefObject
        {
            public string[] Run()
            {
                AppSettingsProvider.Initialize(ConfigurationManager.AppSettings);
                var starter = new ApplicationStarter("PrivaVia.Server", RebusTransactionHandlingType.AutomaticTransactionForAllMessageHandlers);
                var failure = Record.Exception(() => starter.Start(null, startRebus: false));
                var container = ObjectContainer.Instance;
                var resolved = new[]
                {
                    container.Resolve<Product.F2.Common.License.ILicenseService>().GetType().Name,
                    container.Resolve<Cabinet.Server.Scripting.IScriptExecutionService>().GetType().Name,
                    container.Resolve<Product.F2.Common.ISharedSettingsService>().GetType().Name,
                };
                BusDriver.Start(context => new RebusUnitOfWorkForDBHandler(RebusTransactionHandlingType.AutomaticTransactionForAllMessageHandlers, context), false);
                var bus = container.Resolve<ICBus>().GetType().Name;
                starter.Stop();
                return new[] { failure?.GetBaseException().GetType().Name, bus }.Concat(resolved).ToArray();
            }
        }

        [Fact]
        public void The_start_registers_the_services_and_stops_at_the_database_step_without_SQL_Server()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var domain = AppDomain.CreateDomain(DomainName, null, new AppDomainSetup
            {
                ApplicationBase = dir, ConfigurationFile = Path.Combine(dir, "PrivaVia.Server.exe.config")
            });
            try
            {
                var start = (ServerStart)domain.CreateInstanceAndUnwrap(typeof(ServerStart).Assembly.FullName, typeof(ServerStart).FullName);
                var result = start.Run();

                Assert.Equal(new[] { "SqlException", "CBus", "LicenseService", "IronRubyScriptExecutionService", "SharedSettingsService" }, result);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
