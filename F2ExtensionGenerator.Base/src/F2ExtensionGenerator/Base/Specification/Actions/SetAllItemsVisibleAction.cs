/*
 * Holds the visibility expression that decides which items of a property are shown. It must be a
 * lambda taking one string item value and returning a bool. An unbound lambda from parsing gets
 * its parameter typed as string through a new expression converter that uses the standard method
 * and class repositories and the self-service settings. An already bound lambda is kept as is, and
 * any other expression is rejected. GetAction emits no code for this action.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using static PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.SelfService.Common;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    public class SetAllItemsVisibleAction : Action
    {

        public const string XmlName = "All";
        public override string ElementName { get => XmlName; }

        /// <summary>
        /// Declares the expected shape: one string parameter, bool result.
        /// </summary>
        public override ExpressionType ExpectedExpressionType => new LambdaType(
            new List<ExpressionType>
            {
                ExpressionType.StringType
            }, ExpressionType.BoolType);

        public override string ValidationErrorContext => $"The general 'all' visibility expression for '{PropertyName}'";

        public SetAllItemsVisibleAction(IExtensionIdentifierInfo identifierInfo, string propertyName, string expr, string recordName)
            : base(identifierInfo, propertyName, expr, recordName)
        {
        }

        /// <summary>
        /// Reads the Expression property rather than the argument. An unbound lambda gets its
        /// single parameter bound as string, and a bound lambda is returned unchanged.
        /// </summary>
        protected override Expr BindExpression(Expr expr)
        {
            if (Expression is UnboundLambda lambda)
            {
                var srcParser = new ExpressionConverter(IdentifierInfo.IdentifierScope, StandardMethods.BuildRepository(), StandardClassTypes.BuildRepository(), null, settings: SelfServiceExpressionConversion.SelfServiceExpressionConverterSettings);
                var resolvedExpressions = srcParser.BindLambdaParameters(lambda, new List<ExpressionType>
                    {
                        // first parameter is the value in the record
                        ExpressionType.StringType
                    });
                return resolvedExpressions;
            }

            if (Expression is Expr.Lambda)
                return Expression;

            // Non-lambda expressions fail here, and the message names the expression's runtime
            // type, or nothing when it is null.
            throw new ParserException($"The general 'all' item visibility expression for '{PropertyName}' must be a lambda function but was '{Expression?.GetType().Name}'.");
        }

        /// <summary>
        /// Returns null, so this action produces no client-side statement.
        /// </summary>
        public override string GetAction(IExtensionIdentifierInfo identifierInfo, Specification.Properties.ListProperty parentProperty)
        {
            return null;
        }

    }
}
