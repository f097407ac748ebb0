/*
 * One fixture per test class creates a separate AppDomain whose configuration is the server
 * program's config file. It creates ServerInDomain there and calls its Start once. Because
 * ServerInDomain is a MarshalByRefObject, the test domain holds only a proxy, and every helper
 * call runs inside the server's domain. Helpers return strings or string arrays, and the tests
 * compare those. Disposing the fixture unloads the domain, and with it everything the start set
 * up.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PrivaVia.Cabinet.Server;
using PrivaVia.Cabinet.Server.Scripting;
using PrivaVia.Cabinet.Server.Scripting.F2Script;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Cabinet.Server.Server.DBAppSettings;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Environment;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using Xunit;
using Component = Castle.MicroKernel.Registration.Component;
using RSA = PrivaVia.Utility.RSA;

namespace PrivaVia.Tests.Server
{
    /// <summary>
    /// The server's start as the server program runs it, and its core jobs, in a domain of its own with the server's
    /// settings, so that its statics, container and bus stay apart from the other tests. The start registers the
    /// services and domain event handlers and stops at its first database read, as there is no SQL Server here.
    /// </summary>
    public partial class ServerCoreTests : IClassFixture<ServerCoreTests.StartedServer>
    {
        /// <summary>
        /// The friendly name given to the server's domain.
        /// </summary>
        public const string DomainName = "PrivaVia.Server start";

        public sealed class StartedServer : IDisposable
        {
            private readonly AppDomain domain;
            public readonly ServerInDomain Server;
            /// <summary>
            /// The type name of the innermost exception from the start, or null if the start did
            /// not throw.
            /// </summary>
            public readonly string StartFailure;

            public StartedServer()
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // The application base is the test output folder, so the domain loads the same
                // assemblies. ConfigurationManager inside it reads the server's config file rather
                // than the test's.
                domain = AppDomain.CreateDomain(DomainName, null, new AppDomainSetup
                {
                    ApplicationBase = dir, ConfigurationFile = Path.Combine(dir, "PrivaVia.Server.exe.config")
                });
                // The result is a proxy; calls on it run inside the new domain.
                Server = (ServerInDomain)domain.CreateInstanceAndUnwrap(typeof(ServerInDomain).Assembly.FullName, typeof(ServerInDomain).FullName);
                // Runs once per fixture. All tests in the class share this one started server and
                // its state.
                StartFailure = Server.Start();
            }

            /// <summary>
            /// Unloading drops the domain's statics, container and bus together.
            /// </summary>
            public void Dispose() => AppDomain.Unload(domain);
        }

        public partial class ServerInDomain : MarshalByRefObject
        {
            /// <summary>
            /// Kept so that ResolveAndRunBus can stop what Start started.
            /// </summary>
            private ApplicationStarter starter;

            public string Start()
            {
                // The settings must be initialized from the domain's config file before the
                // starter reads any of them.
                AppSettingsProvider.Initialize(ConfigurationManager.AppSettings);
                starter = new ApplicationStarter("PrivaVia.Server", RebusTransactionHandlingType.AutomaticTransactionForAllMessageHandlers);
                // The start is expected to throw at its database step. Record.Exception keeps the
                // failure, so the services registered before that step stay usable. The bus is not
                // started here.
                var failure = Record.Exception(() => starter.Start(null, startRebus: false));
                // With no database, its settings are read from the config file, as a program without a server reads them.
                ObjectContainer.Instance.Register(Component.For<IDBAppSettingsWrapper>().ImplementedBy<AppSettingToDBAppSettingWrapper>().IsDefault());
                // GetBaseException unwraps to the innermost exception, so the test sees
                // "SqlException" rather than a wrapper type.
                return failure?.GetBaseException().GetType().Name;
            }

            /// <summary>A few services the listeners registered, then the bus started and stopped as the server does.</summary>
            public string[] ResolveAndRunBus()
            {
                var container = ObjectContainer.Instance;
                var resolved = new[]
                {
                    container.Resolve<Product.F2.Common.License.ILicenseService>().GetType().Name,
                    container.Resolve<IScriptExecutionService>().GetType().Name,
                    container.Resolve<Product.F2.Common.ISharedSettingsService>().GetType().Name,
                    container.Resolve<Cabinet.Server.Server.TaskManagement.IScriptRunner>().GetType().Name,
                    container.Resolve<Cabinet.Server.Server.TaskManagement.TaskGuideScripts.ITaskExecutorBuilder>().GetType().Name,
                    container.Resolve<Product.F2.Common.SharedServices.IRequisitionService>().GetType().Name,
                    container.Resolve<Cabinet.Server.Server.CAI.ICAIPromptsParser>().GetType().Name,
                };
                // The bus is started with automatic transactions for all handlers, the mode the
                // starter was created with.
                BusDriver.Start(context => new RebusUnitOfWorkForDBHandler(RebusTransactionHandlingType.AutomaticTransactionForAllMessageHandlers, context), false);
                var bus = container.Resolve<ICBus>().GetType().Name;
                starter.Stop();
                // The bus type comes first, then the seven services in resolve order. The test's
                // expected array depends on this order.
                return new[] { bus }.Concat(resolved).ToArray();
            }

            /// <summary>
            /// Returns null when the action succeeds, otherwise "TypeName: message". For example:
            /// "AccessDeniedException: Error decrypting password".
            /// </summary>
            private static string Message(Action action)
            {
                var e = Record.Exception(action);
                return e == null ? null : e.GetType().Name + ": " + e.Message;
            }

            public string[] Login()
            {
                // A key pair of another size than the server's: what it seals never opens with the server's key.
                var clientKeyPair = new RSACryptoServiceProvider(2048);
                return new[]
                {
                    Message(() => AuthenticationHandler.Authenticate("jdoe", RSA.Encrypt("hemmelig", clientKeyPair.ToXmlString(false)), "127.0.0.1")),
                    Message(() => AuthenticationHandler.Authenticate("jdoe", RSA.Encrypt("hemmelig", AuthenticationHandler.GetPublicKey()), "127.0.0.1")),
                };
            }

            public string[] RunScript(string source, long amount)
            {
                var env = new ScriptEnvironment(null, null, null, null, null, null, false, false, null);
                // The script sees one integer property, amount, bound to the given value through a
                // static calculation environment.
                var result = new F2ScriptExecutionService().Execute(source, env, new[] { new Property("amount", ExpressionType.IntegerType) },
                    CalculationEnvironment.CreateStatic(new Dictionary<string, object> { ["amount"] = amount }));
                // Returns Success, Output, log text and errors joined with "\n"; null errors
                // become "". With amount 21 the assert passes (21 > 20), giving "True", "42",
                // "doubling", "". With 5 it fails: "False", null, "", "too small".
                return new[] { result.Success.ToString(), result.Output?.ToString(), result.CustomLogOutput, string.Join("\n", result.Errors ?? new List<string>()) };
            }

            public string[] ChangeSettings(params string[] names)
            {
                // Raises one changed event per setting name and returns null for each handler run
                // that does not throw. Otherwise it returns the exception text.
                return Array.ConvertAll(names, name => Message(() => DomainEvents.Raise(new DBAppSettingChangedDomainEvent(name, null))));
            }
        }

        private readonly StartedServer started;
        private readonly ServerInDomain server;

        /// <summary>
        /// xUnit passes in the shared fixture, and the proxy is taken from it.
        /// </summary>
        public ServerCoreTests(StartedServer started) => (this.started, server) = (started, started.Server);

        [Fact]
        public void The_start_registers_the_services_and_stops_at_the_database_step_without_SQL_Server()
        {
            // Shows that the start got as far as its first database call.
            Assert.Equal("SqlException", started.StartFailure);
            Assert.Equal(new[] { "CBus", "LicenseService", "IronRubyScriptExecutionService", "SharedSettingsService", "ScriptRunner", "TaskExecutorBuilder",
                "RequisitionService", "CAIPromptsParser" }, server.ResolveAndRunBus());
        }

        [Fact]
        public void A_password_sealed_with_the_servers_public_key_is_opened_and_one_sealed_with_another_key_is_refused()
        {
            var results = server.Login();

            // The first login used a foreign key, so decryption itself fails.
            Assert.Equal("AccessDeniedException: Error decrypting password", results[0]);
            // Opened, the password goes on to the user lookup, which finds no database here.
            Assert.StartsWith("AccessDeniedException", results[1]);
            // The two logins failing differently shows that the second password was opened.
            Assert.NotEqual(results[0], results[1]);
        }

        [Fact]
        public void A_script_runs_on_the_given_values_and_a_failed_assertion_comes_back_as_an_error()
        {
            Assert.Equal(new[] { "True", "42", "doubling", "" },
                server.RunScript("Log.Write('doubling'); assert.IsTrue(amount > 20, 'too small'); return amount * 2;", 21));
            Assert.Equal(new[] { "False", null, "", "too small" },
                server.RunScript("assert.IsTrue(amount > 20, 'too small'); return amount;", 5));
        }

        [Fact]
        public void A_changed_setting_that_needs_a_conversion_asks_for_confirmation_through_its_registered_handler()
        {
            // Only the CPR setting has a handler that asks for confirmation. The other name passes
            // with no exception, so its result is null.
            var results = server.ChangeSettings(nameof(CPRServerAppSettings.CPRErrorCodesToBeIgnored), "SomeOtherSetting");

            Assert.StartsWith("UserConfirmationException", results[0]);
            Assert.Null(results[1]);
        }
    }
}
