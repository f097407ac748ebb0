/*
 * Parses rule source text into an expression and makes it fit an expected type. The text overload
 * fills in the standard method and class repositories when none are given, then parses and
 * converts the text. When an expected lambda type meets an unbound lambda, it binds the lambda to
 * that type's parameter types. The result then goes to the expression overload, which asks the
 * resolver's type converter definition to convert it. Evaluation errors are rethrown with the
 * caller's context in front of the message.
 */
using PrivaVia.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.Utility.Values;
using CuttingEdge.Conditions;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using System.Xml.Serialization;

namespace PrivaVia.F2.UIRules.Utility
{
    public static class TypeCheckerUtility
    {
        public static Expr VerifyExpressionType(ExpressionType expectedType,
            string src,
            IIdentifierResolver identifierDeclarations,
            ExpressionConverterSettings settings,
            string errorContext,
            IMethodRepository methods = null,
            IClassTypeRepository classes = null,
            IReferenceTypeRepository referenceTypes = null)
        {
            Expr expr;
            try
            {
                // Only methods and classes get defaults; referenceTypes is passed on as given,
                // possibly null.
                methods = methods ?? PrivaVia.F2.UIRules.Utility.Methods.StandardMethods.BuildRepository();
                classes = classes ?? PrivaVia.F2.UIRules.Utility.Types.StandardClassTypes.BuildRepository();
                expr = ExpressionParser.ParseAndConvert(src,
                        settings,
                        identifierDeclarations,
                        methods,
                        classes,
                        referenceTypes);

                // Try re-casting the expression to an unbound lambda expression with expected lambda parameter types
                if (expectedType is LambdaType expectedLambdaType &&
                    expr is Expr.UnboundLambda unboundLambda)
                {
                    var converter = new ExpressionConverter(identifierDeclarations,
                        methods,
                        classes,
                        referenceTypes,
                        settings);

                    // Gives the unbound lambda the expected parameter types before the conversion
                    // below checks it against the expected type.
                    expr = converter.BindLambdaParameters(unboundLambda, expectedLambdaType.ParameterTypes);
                }
            }
            catch (EvaluationException e)
            {
                // The new exception carries only the text, with no position information. For
                // errorContext "field A" the message reads "Error context: field A. " followed by
                // the original message; a null context adds nothing.
                throw new EvaluationException((errorContext != null ? "Error context: " + errorContext + ". " : "") + e.Message, (PosInfo)null);
            }
            // Only a non-null parse result is checked. The converted expression returned by the
            // check replaces the parsed one, so the caller gets the expression in the expected type.
            if(expr != null)
                expr = VerifyExpressionType(expectedType, expr, errorContext, identifierDeclarations);

            return expr;
        }

        public static Expr VerifyExpressionType(ExpressionType expectedType, Expr expr, string errorContext, IIdentifierResolver identifierInfo)
        {
            return identifierInfo.TypeConverterDefinition.ConvertExpressionToMatchExpectedType(expectedType, expr, errorContext);
        }

        public static bool CanConvertToExpectedType(ExpressionType expectedType, ExpressionType actualType, IIdentifierResolver identifierInfo)
        {
            return identifierInfo.TypeConverterDefinition.CanConvertToExpectedType(expectedType, actualType);
        }

        public static bool IsReferenceType(string type, IReferenceTypeRepository referenceTypes)
        {
            // Without a repository no reference types are known, so every name gives false.
            if (referenceTypes == null)
                return false;

            return referenceTypes.HasReferenceType(type);
        }
    }
}
