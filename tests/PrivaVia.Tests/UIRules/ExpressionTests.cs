/*
 * Tests the UI rule expression language from end to end: source text is parsed, type-checked
 * against declared identifiers and the method and class-type repositories, and then reduced to a
 * value. Most tests go through Evaluate, which pairs a fresh Identifiers() declaration set with
 * the shared Values dictionary. Any property a source string uses must therefore be declared in
 * the one and given a value in the other. Other tests build their own declarations to check
 * inferred types, dependency sets, record comparison and case references.
 */
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using Xunit;

namespace PrivaVia.Tests.UIRules
{
    public class ExpressionTests
    {
        /// <summary>
        /// Builds a new declaration set on each call, so declarations added in one test never reach
        /// another.
        /// </summary>
        internal static IdentifierDeclarations Identifiers()
        {
            var ids = new IdentifierDeclarations();
            ids.DeclareProperty(new Property("amount", ExpressionType.IntegerType));
            ids.DeclareProperty(new Property("name", ExpressionType.StringType));
            ids.DeclareProperty(new Property("nick", ExpressionType.StringType));
            ids.DeclareProperty(new Property("due", ExpressionType.DateType));
            ids.DeclareProperty(new Property("scores", new ListType("Scores", ExpressionType.IntegerType)));
            return ids;
        }

        /// <summary>
        /// Read by Evaluate and used as ScriptTests' default values; a test that needs other values
        /// copies it rather than changing it. Integers are held as long, which is why the expected
        /// integers below carry an L suffix.
        /// </summary>
        internal static readonly Dictionary<string, object> Values = new Dictionary<string, object>
        {
            ["amount"] = 5L,
            ["name"] = "Ann",
            ["nick"] = null,
            ["due"] = new DateTime(2024, 3, 1),
            ["scores"] = new List<object> { 1L, 3L, 4L, 2L },
        };

        /// <summary>
        /// Parses, type-checks and converts the source, then reduces it with a PredicateCalculator
        /// reading Values; type errors surface as exceptions from this call.
        /// </summary>
        private static object Evaluate(string source) =>
            ExpressionParser.ParseAndConvert(source, ExpressionConverterSettings.Default, Identifiers(), StandardMethods.BuildRepository(), StandardClassTypes.BuildRepository()).Reduce(new PredicateCalculator(Values));

        [Fact]
        public void An_expression_is_type_checked_and_evaluated_against_the_identifiers()
        {
            // Each conjunct is true with the test values: 5 * 2 + 1 = 11 > 10, only 3 and 4 pass s
            // > 2, the fold sums 1 + 3 + 4 + 2 = 10, and the null nick coalesces to 'none'. AND
            // and && are mixed in one expression.
            Assert.Equal(true, Evaluate(
                "amount * 2 + 1 > 10 AND name + '!' = 'Ann!' AND due.Year() = 2024 " +
                "&& scores.Where(s => s > 2).Count() = 2 && scores.Fold(0, (acc, s) => acc + s) = 10 && nick ?? 'none' = 'none'"));
        }

        /// <summary>
        /// Worked values: 2 + 12 - 3 = 11; (!false &amp;&amp; false) || true = true; amount 5 &gt;
        /// 3 picks 'big'; 5 &lt; 3 is false, so the else branch gives 2.
        /// </summary>
        [Theory]
        [InlineData("2 + 3 * 4 - 6 / 2", 11L)]
        [InlineData("!false && false || true", true)]
        [InlineData("amount > 3 ? 'big' : 'small'", "big")]
        [InlineData("if amount < 3 then 1 else 2", 2L)]
        public void Operators_bind_by_precedence(string source, object expected)
        {
            Assert.Equal(expected, Evaluate(source));
        }

        [Fact]
        public void An_ill_typed_expression_is_reported()
        {
            // Adding a boolean to an integer fails type checking, and the message names the
            // operator.
            var e = Assert.Throws<EvaluationException>(() => Evaluate("amount + true > 1"));
            Assert.Contains("'+'", e.Message);
        }

        [Fact]
        public void A_syntax_error_names_its_place()
        {
            var e = Assert.Throws<FormatException>(() => PrivaVia.F2.UIRules.Parsing.ParseExprWithPosInfo("amount +\n  * 2"));
            Assert.Contains("line 2, column 3", e.Message);
        }

        [Fact]
        public void The_identifiers_an_expression_depends_on_are_computed()
        {
            var expr = ExpressionParser.ParseAndConvert("amount > 1 && scores.Count() > name.Length()", ExpressionConverterSettings.Default, Identifiers(), StandardMethods.BuildRepository());
            // Count and Length are method calls, so excludeMethods drops them and only the three
            // properties remain, sorted so the order is stable.
            var ids = expr.CalculateDependencies(excludeMethods: true).Select(i => i.ToString()).OrderBy(i => i);
            Assert.Equal(new[] { "amount", "name", "scores" }, ids);
        }

        [Fact]
        public void A_two_parameter_where_lambda_gets_the_element_and_its_index()
        {
            Assert.Equal(true, Evaluate("scores.Where((s, i) => i > 2).Count() = 2"));
        }

        [Fact]
        public void With_methods_kept_a_member_after_an_indexer_is_recorded_against_the_indexed_list()
        {
            var ids = new IdentifierDeclarations();
            var people = ids.DeclareListType(new ListType("Persons", ids.DeclareRecordType(new RecordType("Person", new[] { new Property("name", ExpressionType.StringType) }))));
            ids.DeclareProperty(new Property("owner", ids.DeclareRecordType(new RecordType("Owner", new[] { new Property("people", people) }))));
            // Finds the single dependency called name and returns the name of the identifier it
            // hangs from.
            string ParentOfName(string source) => ExpressionParser.ParseAndConvert(source, ExpressionConverterSettings.Default, ids, StandardMethods.BuildRepository())
                .CalculateDependencies(excludeMethods: false).OfType<MemberIdentifier>().Single(m => m.Id == "name").Parent.ToString();

            Assert.Equal("people", ParentOfName("owner.people[0].name"));
            // A Where call between the list and the indexer still leaves people as the parent.
            Assert.Equal("people", ParentOfName("owner.people.Where(p => true)[0].name"));
        }

        [Fact]
        public void An_enumeration_coalesced_with_a_string_is_a_string()
        {
            var ids = new IdentifierDeclarations();
            var colour = ids.DeclareEnumerationType(new EnumerationType("Colour", new[] { new EnumerationItem("Red", "r") }));
            ids.DeclareProperty(new Property("a", colour));
            ids.DeclareProperty(new Property("b", colour));
            ExpressionType TypeOf(string source) => ExpressionParser.ParseAndConvert(source, ExpressionConverterSettings.Default, ids, StandardMethods.BuildRepository()).Info.Type;

            // Coalescing an enumeration with a string literal gives a string, while a chain of
            // enumeration properties ending in a Colour item keeps the enumeration type.
            Assert.Equal(ExpressionType.StringType, TypeOf("a ?? 'x'"));
            Assert.Equal(colour, TypeOf("a ?? b ?? Colour.r"));
        }

        [Fact]
        public void Record_values_compare_equal_only_with_the_same_assignments()
        {
            var comparer = ExpressionComparison.NormalizedExpressionComparer<string>(s => s, ExpressionConverterSettings.Default);
            // The extra age assignment makes the second pair unequal even though the name
            // assignments match.
            Assert.True(comparer.Equals("new Person { name = 'Ann' }", "new Person { name = 'Ann' }"));
            Assert.False(comparer.Equals("new Person { name = 'Ann' }", "new Person { name = 'Ann', age = 3 }"));
        }

        [Fact]
        public void Substring_returns_the_text_from_the_start_index_up_to_the_end_index()
        {
            // Index 1 up to 3 of "Ann" gives "nn".
            Assert.Equal("nn", Evaluate("name.Substring(1, 3)"));
        }

        [Fact]
        public void Two_case_references_to_the_same_case_id_are_equal()
        {
            // Built on the case-only task management types so that the case reference type is
            // known; both properties hold the id 42.
            var ids = new IdentifierDeclarations(TaskManagementReferenceTypes.CaseOnly);
            ids.DeclareProperty(new Property("parent", TaskManagementReferenceTypes.CaseReferenceType));
            ids.DeclareProperty(new Property("origin", TaskManagementReferenceTypes.CaseReferenceType));
            var values = new Dictionary<string, object> { ["parent"] = 42L, ["origin"] = 42L };

            Assert.Equal(true, ExpressionParser.ParseAndConvert("parent = origin", ExpressionConverterSettings.Default, ids, StandardMethods.BuildRepository())
                .Reduce(new PredicateCalculator(values)));
        }

        [Fact]
        public void A_checked_rule_comes_back_converted_to_the_expected_type()
        {
            // Asks for a decimal rule from the integer property amount, so the returned expression
            // reduces 5 to 5m rather than 5L.
            var expr = TypeCheckerUtility.VerifyExpressionType(ExpressionType.DecimalType, "amount", Identifiers(), ExpressionConverterSettings.Default, null);
            Assert.Equal(5m, expr.Reduce(new PredicateCalculator(Values)));
        }
    }
}
