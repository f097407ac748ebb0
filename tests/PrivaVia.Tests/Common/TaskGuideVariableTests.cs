/*
 * Checks that task-guide variables are computed in dependency order. VarOrdering parses each
 * variable's expression to find the names it depends on. VarScopeInstance evaluates the
 * expressions against the identifier declarations, and CalculateAllVarValues walks the ordering,
 * reading field values from the environment and collecting any messages in the errors list.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.UIRulesExtensions;
using PrivaVia.Product.F2.Common.Variants;
using Xunit;

namespace PrivaVia.Tests.Common
{
    public class TaskGuideVariableTests
    {
        [Fact]
        public void Variables_are_calculated_in_dependency_order_whatever_order_they_are_declared_in()
        {
            // Total is declared before Price but depends on it, and Price depends on the field
            // Base, so taking the declaration order would compute Total too early.
            var vars = new List<VarDTO>
            {
                new VarDTO { Name = "Total", Type = "int", Value = "Price * 2" },
                new VarDTO { Name = "Price", Type = "int", Value = "Base + 1" },
            };
            var fields = new FieldsDataDTO
            {
                Enumerations = new FieldsDataDTO.Enumeration[0], Sets = new FieldsDataDTO.Set[0],
                Records = new FieldsDataDTO.Record[0], Lists = new FieldsDataDTO.List[0],
                FieldDeclarations = new[] { new FieldsDataDTO.FieldDeclaration { Name = "Base", Type = "int" } },
            };
            var referenceTypes = new ReferenceTypeRepository();
            // The identifier declarations are built from both the fields and the variables, so an
            // expression may name either.
            var identifiers = VarCalculation.CreateIdentifierDeclarations(fields, vars, null, false, referenceTypes, true, false);
            var settings = ExpressionConverterSettings.Default;
            var ordering = new VarOrdering(vars,
                s => ExpressionParser.ParseAndConvert(s, settings, null, TaskManagementStandardMethods.BuildRepository(), StandardClassTypes.BuildRepository()).CalculateDependencies(true),
                identifiers, new Dictionary<string, IEnumerable<string>>());
            var scope = new VarScopeInstance(vars, identifiers, null, context => ExpressionParser.ParseAndConvert(context.Expression,
                settings.WithTopLevelLambdaBindings(context.TopLevelLambdaParameters), context.Identifiers, TaskManagementStandardMethods.BuildRepository(), StandardClassTypes.BuildRepository()));
            var env = new Dictionary<string, object> { ["Base"] = 4 };
            var errors = new List<string>();

            VarCalculation.CalculateAllVarValues(new Dictionary<string, List<IVarScopeInstance>> { [""] = new List<IVarScopeInstance> { scope } },
                ordering, env, referenceTypes, true, false, errors);

            Assert.Empty(errors);
            // The ordering must put Price first even though it was declared second.
            Assert.Equal(new[] { "Price", "Total" }, ordering.GetAllVars().Select(v => v.Var.Name));
            // Worked through: Base is 4, Price is 4 + 1 = 5, and Total is 5 * 2 = 10. The value is
            // converted to long because the width of the stored integer is not fixed here.
            Assert.Equal(10L, System.Convert.ToInt64(scope.GetVarInstance("Total").Value));
        }
    }
}
