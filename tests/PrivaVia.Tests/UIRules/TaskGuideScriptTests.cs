/*
 * Converts F2 scripts with the parser against the properties a guide adds to the case's field
 * data. The tests check the resulting statement lists and the error raised when a script reads a
 * field that is not declared.
 */
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using Xunit;

namespace PrivaVia.Tests.UIRules
{
    public class TaskGuideScriptTests
    {
        /// <summary>
        /// Declares 'amount' as an integer and 'name' as a string, the field-data properties the
        /// scripts here read. It passes no import definitions and the default converter settings.
        /// </summary>
        private static Script Convert(string source)
        {
            var guide = new IdentifierDeclarations();
            guide.DeclareProperty(new Property("amount", ExpressionType.IntegerType));
            guide.DeclareProperty(new Property("name", ExpressionType.StringType));
            return F2ScriptParser.ParseAndConvertScript(source, null, ExpressionConverterSettings.Default, new IScriptImportDefinition[0], guide);
        }

        [Fact]
        public void A_task_guide_script_is_converted_against_the_case_and_dossier_types()
        {
            // Three statements result: the var declaration, the if, and the final return. The
            // third is typed String because it returns a string literal.
            var script = Convert(@"
                var doubled = f2case.FieldData.amount * 2;
                if (doubled > 10 && f2case.Title != '') { return f2case.Title + ' ' + f2case.FieldData.name; }
                return 'small';");
            Assert.Equal(3, script.Body.Count);
            Assert.Equal("String", script.Body[2].StatementType.ToString());
        }

        [Fact]
        public void A_field_the_guide_does_not_declare_is_rejected()
        {
            // Reading an undeclared field throws EvaluationException during conversion, and the
            // message names the field.
            var e = Assert.Throws<EvaluationException>(() => Convert("return f2case.FieldData.nosuch;"));
            Assert.Contains("nosuch", e.Message);
        }

        [Fact]
        public void A_script_may_clear_the_dossiers_supplementary_units()
        {
            var script = Convert("dossier.ClearSupplementaryUnits();");
            Assert.Single(script.Body);
        }

        [Fact]
        public void A_script_is_converted_without_guide_identifiers()
        {
            // The overload without the declarations argument still converts a script that uses no
            // guide fields.
            var script = F2ScriptParser.ParseAndConvertScript("return 1 + 1;", null, ExpressionConverterSettings.Default, new IScriptImportDefinition[0]);
            Assert.Single(script.Body);
        }
    }
}
