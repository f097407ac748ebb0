using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Parser;
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    /// <summary>
    /// An expression bound to a named item (property, variable, layout element). The expression
    /// text is parsed and type checked by ParseExpression and turned into JavaScript by GetAction.
    /// </summary>
    public abstract class Action
    {
        public const string XmlName = "Action";

        protected Expr _expression;

        public IExtensionIdentifierInfo IdentifierInfo { get; private set; }
        public string PropertyName { get; private set; }
        public string Expr { get; set; }
        public string RecordName { get; private set; }
        public Expr Expression => _expression;
        public List<string> UsedInLists { get; } = new List<string>();

        public abstract string ElementName { get; }
        public abstract ExpressionType ExpectedExpressionType { get; }
        public abstract string ValidationErrorContext { get; }
        public virtual bool IsModifyingAction => false;

        protected Action(IExtensionIdentifierInfo identifierInfo, string propertyName, string expr, string recordName)
        {
            IdentifierInfo = identifierInfo;
            PropertyName = propertyName;
            Expr = expr;
            RecordName = recordName;
        }

        public abstract string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty);

        public virtual void ParseExpression(ListProperty parentProperty)
        {
            _expression = ExtensionValidator.VerifyExpressionType(ExpectedExpressionType,
                ParseExpression(Expr, parentProperty, null), ValidationErrorContext, IdentifierInfo.IdentifierScope);
        }

        /// <summary>
        /// Parses src in the scope of the parent list, if any; returns null for an empty or
        /// unparsable text (the errors go to the error handler).
        /// </summary>
        protected Expr ParseExpression(string src, ListProperty parentProperty, string errorContext)
        {
            if (string.IsNullOrEmpty(src)) return null;
            var expr = ExtensionParser.GetExpression(src, IdentifierInfo, parentProperty);
            if (expr == null)
                IdentifierInfo.ErrorHandler.handleError((errorContext ?? ValidationErrorContext) + " could not be parsed: '" + src + "'.");
            return expr == null ? null : BindExpression(expr);
        }

        protected virtual Expr BindExpression(Expr expr) => expr;

        /// <summary>
        /// Parses and type checks an expression text against the expected type; the result is
        /// only used for its errors.
        /// </summary>
        protected Expr ParseAndVeriyExpression(string src, string errorContext)
        {
            return ExtensionValidator.VerifyExpressionType(ExpectedExpressionType, src, IdentifierInfo, errorContext, null);
        }

        public virtual List<Identifier> GetExpressionDependencyIdentifiers() => GetExpressionDependencyIdentifiers(Expression);

        protected List<Identifier> GetExpressionDependencyIdentifiers(Expr expr)
        {
            return expr == null ? new List<Identifier>() : expr.CalculateDependencies(true);
        }

        public virtual void Validate(List<string> errors)
        {
            if (!string.IsNullOrEmpty(Expr) && Expression == null)
                errors.Add(ValidationErrorContext + " is not a valid expression: '" + Expr + "'.");
        }

        public string GetExpressionAsJavaScript(IExtensionIdentifierInfo identifierInfo, bool propertyIsInList)
        {
            return GetExpressionAsJavaScript(Expression, identifierInfo, propertyIsInList);
        }

        protected string GetExpressionAsJavaScript(Expr expr, IExtensionIdentifierInfo identifierInfo, bool propertyIsInList)
        {
            if (expr == null) return "null";
            return ExpressionIteratorTDBU.Reduce<JavaScriptExpressionGenerator.State, string>(expr,
                new JavaScriptExpressionGenerator(identifierInfo, propertyIsInList), new JavaScriptExpressionGenerator.State());
        }

        /// <summary>
        /// The JavaScript that yields the record arguments of every record in the named list.
        /// </summary>
        protected string GetRecordArgsString(string listName) => "recordData.GetRecordArgs('" + listName + "')";
    }
}
