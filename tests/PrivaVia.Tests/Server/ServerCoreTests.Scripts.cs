/*
 * Runs task-guide scripts and a self-service reply event through the services that the server's
 * start registered in its own domain. RunScriptOnDossier sets a current user and then runs one
 * source in two script languages. ExecuteScriptSteps parses a script definition from XML, builds
 * an executor, and returns each step's action results plus the overall outcome.
 * PublishReplyStarted publishes an event and waits for the command that the server sends for it.
 * The tests read from these results how far each path gets without SQL Server.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Messages;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideScripts;
using PrivaVia.Castle;
using PrivaVia.F2.Messages.TaskManagement;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using Rebus.Bus;
using Rebus.Handlers;
using Xunit;

namespace PrivaVia.Tests.Server
{
    /// <summary>
    /// Task-guide scripts and the server's own commands, through the services the server's start registers.
    /// </summary>
    public partial class ServerCoreTests
    {
        public partial class ServerInDomain
        {
            public string[] RunScriptOnDossier()
            {
                // A script runs in a user's request.
                ObjectContainer.Instance.Resolve<ICurrentUserService>().Context = new DummyCurrentUserInformation();
                var runner = ObjectContainer.PrivaViaInstance.Resolve<IScriptRunner>();
                var dossier = new F2Dossier { Title = "Letter" };
                // The same source runs once per language. Index 0 holds the F2 errors and index 1
                // the Ruby errors, each joined with "\n".
                return new[] { ScriptLanguageType.F2, ScriptLanguageType.Ruby }.Select(language =>
                    string.Join("\n", runner.RunScript(language, "return dossier.Title;", false, false, null, null, dossier, null, new GuideArgs()).Errors)).ToArray();
            }

            public string[][] ExecuteScriptSteps()
            {
                // Three steps: Review ignores errors, Send does not, and Never comes after Send.
                // This order lets the test see where execution stops.
                const string xml = @"<TaskScripts xmlns='http://privavia.com/taskguide/scripts/schema/2015/07/01'><Scripts>
                    <Script Name='Close'>
                      <Execute ItemKey='Review' IgnoreErrors='true'><CompleteTask /><ExecuteAction ActionName='Archive' /></Execute>
                      <Execute ItemKey='Send'><ExecuteTask /><CompleteTask /></Execute>
                      <Execute ItemKey='Never'><CompleteTask /></Execute>
                    </Script></Scripts></TaskScripts>";
                // The serializer needs the schema namespace on the root, and FindScript picks the
                // script by its Name attribute.
                var script = XmlSerializerSingleton<TaskScriptsDefinition>.Deserialize(new StringReader(xml)).FindScript("Close");
                var executor = ObjectContainer.PrivaViaInstance.Resolve<ITaskExecutorBuilder>().Build(script, 4711, new TaskGuide(), new GuideArgs(), false, new TaskManagementService());
                // The steps are calculated from the script first and then executed. The result
                // holds one entry per executed step plus an overall IsOk.
                var result = executor.Execute(executor.CalculateScriptSteps());
                // Each step becomes a row of "ResultType ItemKey" texts, and one last row holds
                // IsOk. With two executed steps that is three rows.
                return result.Results.Select(step => step.Results.Select(action => action.GetType().Name + " " + action.ItemKey).ToArray())
                    .Concat(new[] { new[] { result.IsOk.ToString() } }).ToArray();
            }

            public class StartReplyCommandSeen : IHandleMessages<StartSelfServiceReplyProcessCommand>
            {
                /// <summary>
                /// Static, so the transient handler instance and the helper share it. TrySetResult
                /// keeps the first reply key and ignores any later delivery instead of throwing.
                /// </summary>
                public static readonly TaskCompletionSource<string> ReplyKey = new TaskCompletionSource<string>();
                public System.Threading.Tasks.Task Handle(StartSelfServiceReplyProcessCommand message) { ReplyKey.TrySetResult(message.ReplyData.ReplyKey); return System.Threading.Tasks.Task.CompletedTask; }
            }

            public string PublishReplyStarted()
            {
                ObjectContainer.Instance.Register(Component.For<IHandleMessages<StartSelfServiceReplyProcessCommand>>().ImplementedBy<StartReplyCommandSeen>().LifestyleTransient());
                // Without SQL Server the messages are handled without the database transaction the server opens for each.
                BusDriver.Start(context => new RebusUnitOfWorkForDBHandler(RebusTransactionHandlingType.ManualTransactionHandlingInMessageHandlers, context), false);
                try
                {
                    // Wait blocks until the publish call completes, not until the command has been
                    // handled. That is why the key is awaited separately below.
                    ObjectContainer.Instance.Resolve<IBus>().Publish(new SelfServiceReplyProcessStartedEvent { ReplyKey = "reply-1" }).Wait();
                    // Returns null if no start command is handled within 10 seconds, so the test
                    // fails on the value instead of hanging.
                    return StartReplyCommandSeen.ReplyKey.Task.Wait(TimeSpan.FromSeconds(10)) ? StartReplyCommandSeen.ReplyKey.Task.Result : null;
                }
                finally
                {
                    BusDriver.Stop();
                }
            }
        }

        [Fact]
        public void The_script_runner_runs_a_dossier_script_on_the_engine_of_its_language()
        {
            var errors = server.RunScriptOnDossier();

            // The F2Script engine reads the dossier's case before the script runs; this dossier has none.
            Assert.Equal("No case supplied for Ruby script execution and no case on supplied dossier.", errors[0]);
            Assert.Equal("Ruby scripts cannot be run: the IronRuby engine is a stand-in here.", errors[1]);
        }

        [Fact]
        public void The_task_executor_runs_the_script_steps_in_order_and_stops_at_a_failed_step_that_does_not_ignore_errors()
        {
            var steps = server.ExecuteScriptSteps();

            // Each action reaches the database, which is not here, so each fails.
            Assert.Equal(new[] { "ExceptionStepActionResult Review", "ExceptionStepActionResult Review" }, steps[0]);
            // Send does not ignore errors. Its first action fails, so its CompleteTask gets no
            // result and the script stops.
            Assert.Equal(new[] { "ExceptionStepActionResult Send" }, steps[1]);
            Assert.Equal(new[] { "False" }, steps[2]);
            // Two step rows plus the IsOk row: the Never step has no row because it never ran.
            Assert.Equal(3, steps.Length);
        }

        [Fact]
        public void A_started_self_service_reply_sends_its_start_command_to_the_servers_own_queue()
        {
            Assert.Equal("reply-1", server.PublishReplyStarted());
        }
    }
}
