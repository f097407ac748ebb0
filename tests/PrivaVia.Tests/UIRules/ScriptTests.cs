using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Environment;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Scripting;
using PrivaVia.F2.UIRules.Utility.Types;
using Xunit;

namespace PrivaVia.Tests.UIRules
{
    public class ScriptTests
    {
        private static object Run(string source)
        {
            var ids = ExpressionTests.Identifiers();
            var environment = new ConvertEnvironment(ids, StandardMethods.BuildRepository(), StandardClassTypes.BuildRepository(), new ReferenceTypeRepository(), ids.TypeConverterDefinition, null);
            var script = new F2ScriptConverter(ExpressionConverterSettings.Default, environment).Script(ScriptParsing.ParseScriptWithPosInfo(source));
            return new F2ScriptExecutor(CalculationEnvironment.CreateStatic(ExpressionTests.Values)).Script(script).Value;
        }

        [Fact]
        public void A_script_assigns_branches_loops_and_returns_a_value()
        {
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
            Assert.Equal(40L, result);
        }

        [Fact]
        public void Assigning_an_undeclared_variable_is_rejected()
        {
            var e = Assert.Throws<EvaluationException>(() => Run("total = 1;"));
            Assert.Contains("undeclared", e.Message);
        }

        [Fact]
        public void Only_calls_and_assignments_stand_as_statements()
        {
            Assert.Throws<FormatException>(() => ScriptParsing.ParseScriptWithPosInfo("amount + 1;"));
        }
    }
}
