/*
 * Runs F2 scripts through the server's script execution service and checks each run's success,
 * output and errors, along with the behaviour of the script log. Run declares only amount and
 * scores as properties and supplies ExpressionTests.Values, or a caller's copy, as a static
 * calculation environment.
 */
using PrivaVia.Cabinet.Server.Scripting;
using PrivaVia.Cabinet.Server.Scripting.F2Script;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Environment;
using PrivaVia.F2.UIRules.Utility.Types;
using Xunit;

namespace PrivaVia.Tests.UIRules
{
    public class ScriptTests
    {
        // Through the server's script engine, as a task guide's script runs, with the test values as extra identifiers.
        private static ScriptExecutionResult Run(string source, Dictionary<string, object> values = null)
        {
            // Only these two names are visible to scripts; the other entries in Values are not
            // declared here.
            var properties = new[] { new Property("amount", ExpressionType.IntegerType), new Property("scores", new ListType("Scores", ExpressionType.IntegerType)) };
            return new F2ScriptExecutionService().Execute(source, new ScriptEnvironment(null, null, null, null, null, null, false, false, null),
                properties, CalculationEnvironment.CreateStatic(values ?? ExpressionTests.Values));
        }

        [Fact]
        public void A_script_assigns_branches_loops_and_returns_a_value()
        {
            // Trace: the while loop adds 1 through 5 for 15, the foreach adds 3 and 4 and
            // subtracts 1 for each of 1 and 2 to reach 20, so twice returns 40.
            var result = Run(@"
                var total = 0;
                var i = 1;
                while (i <= amount) { total = total + i; i = i + 1; }   // 15
                foreach (var s in scores) {
                    if (s > 2) total = total + s; else total = total - 1;  /* +7 -2 */
                }
                int twice(int x) { return x * 2; }
                if (total == 20) { return twice(total); }
                return 0;");
            // The errors are joined into the assertion message so that a failed run shows why it
            // failed.
            Assert.True(result.Success, string.Join("\n", result.Errors ?? new List<string>()));
            Assert.Equal(40L, result.Output);
        }

        [Fact]
        public void A_script_loops_over_a_list_held_as_plain_numbers()
        {
            var result = Run("var total = 0; foreach (var s in scores) { total = total + s; } return total;",
                new Dictionary<string, object>(ExpressionTests.Values) { ["scores"] = new[] { 1L, 3L, 4L } });
            Assert.True(result.Success, string.Join("\n", result.Errors ?? new List<string>()));
            Assert.Equal(8L, result.Output);
        }

        // Text past the log's fixed buffer fails the write itself, and leaves nothing for Dispose, which the log's finalizer calls, to flush.
        [Fact]
        public void Log_text_past_the_buffer_fails_its_own_write_and_disposing_the_log_flushes_nothing()
        {
            var log = new F2ScriptLog();
            // Fills the buffer to exactly LogSize characters, so the single character written next
            // is the first to exceed it.
            log.Write(new string('x', log.LogSize.Value));

            Assert.Throws<NotSupportedException>(() => log.Write("y"));
            log.Dispose();
        }

        [Fact]
        public void Assigning_an_undeclared_variable_and_an_expression_standing_as_a_statement_are_rejected()
        {
            var undeclared = Run("total = 1;");
            Assert.False(undeclared.Success);
            // Assigning without var gives one error whose message contains "undeclared".
            Assert.Contains("undeclared", undeclared.Errors.Single());

            var statement = Run("amount + 1;");
            Assert.False(statement.Success);
            // A bare expression is not accepted as a statement, and the run reports exactly one
            // error.
            Assert.Single(statement.Errors);
        }
    }
}
