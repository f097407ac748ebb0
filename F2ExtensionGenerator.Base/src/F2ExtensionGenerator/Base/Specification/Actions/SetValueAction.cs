using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base;
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    /// <summary>
    /// Assigns a computed value to a property or variable. It can optionally be guarded by a
    /// condition, wrapped in a format, and given a fallback for NaN or Infinity.
    /// </summary>
    public class SetValueAction : Action
    {
        public const string XmlName = "Value";

        /// <summary>
        /// XML name of the element for this type of action.<br />
        /// Example: SetValue
        /// </summary>
        public override string ElementName
        {
            get { return XmlName; }
        }

        /// <summary>
        /// How the expression value should be modified before assigned to the target. Default is "{expr}".
        /// </summary>
        public string ModifierFormat { get; set; }

        /// <summary>
        /// Value to use when an error occurs during expression evaluation, i.e. a javascript exception is thrown. Default is null.
        /// </summary>
        public string ValueOnError { get; set; }

        /// <summary>
        /// Run when page is loaded.
        /// </summary>
        public bool SetOnLoad { get; set; }

        /// <summary>
        /// Run the modifier expression only if this condition is true.
        /// </summary>
        private string _cond;
        public string Cond
        {
            get { return _cond; }
            set
            {
                if (_cond != value)
                {
                    _cond = value;
                    // Changing Cond invalidates the parsed condition, so Condition throws until
                    // ParseExpression runs again.
                    _condition = null; // clear cached parsed expression
                }
            }
        }

        protected Expr _condition
        {
            private get;
            set;
        }

        public Expr Condition
        {
            get
            {
                if (_condition == null)
                    throw new NotImplementedException(
                        "The Condition expression for Value should have been compiled explicitly at an earlier time! " +
                        "RecordType: " + RecordName + ". Expression: " + Cond + ". PropertyName: " + PropertyName + ".");
                return _condition;
            }
        }

        /// <summary>
        /// The expected expression result type. 
        /// Will be type checked during parsing and validation.
        /// </summary>
        public override ExpressionType ExpectedExpressionType
        {
            // The expected type depends on the target, as resolved by GetType, so no fixed type is
            // exposed.
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Friendly description used when validation fails to explain the context of the error, i.e. generally
        /// what kind of action the descriptor is.<br />
        /// Example: The hide condition expression for a Datafield containing 'Button1'
        /// </summary>
        public override string ValidationErrorContext
        {
            get { return "The value expression for '" + PropertyName + "'"; }
        }

        /// <summary>
        /// Friendly description used when validation fails to explain the context of the error, i.e. generally
        /// what kind of action the descriptor is.<br />
        /// Example: The hide condition expression for a Datafield containing 'Button1'
        /// </summary>
        private string ConditionValidationErrorContext
        {
            get { return "The Condition expression for the Value element for '" + PropertyName + "'"; }
        }

        public override bool IsModifyingAction
        {
            get { return true; }
        }

        /// <summary>
        /// Constructs a new parsed SetValueAction. The expression will be parsed, but the type check will not
        /// be done until ParseExpression is called.
        /// </summary>
        /// <param name="identifierInfo"></param>
        /// <param name="propertyName">The property name is used to generate the name of the SetValue expression</param>
        /// <param name="expr">Expr is the value expression</param>
        /// <param name="modifierFormat">
        /// The format around the value expression, "{expr}" is replaced with the expression.
        /// </param>
        /// <param name="valueOnError"></param>
        /// <param name="setOnLoad">True if the value should be set when the eForm loads</param>
        /// <param name="recordName">Record type reference,  eg. HelpText</param>
        /// <param name="cond"></param>
        public SetValueAction(IExtensionIdentifierInfo identifierInfo, string propertyName, string expr, string modifierFormat, string valueOnError, string recordName, bool setOnLoad, string cond)
            : base(identifierInfo, propertyName, expr, recordName)
        {
            ModifierFormat = modifierFormat ?? "{expr}";
            ValueOnError = valueOnError;
            SetOnLoad = setOnLoad;
            // An empty condition defaults to "true", which GetAction recognises as a constant and
            // omits.
            Cond = String.IsNullOrEmpty(cond) ? "true" : cond;
        }

        /// <summary>
        /// Returns the list of identifiers that an expression uses. Returns the empty list if no identifiers
        /// were used or if no expression was present.
        /// </summary>
        /// <returns></returns>
        public override List<Identifier> GetExpressionDependencyIdentifiers()
        {
            var result = base.GetExpressionDependencyIdentifiers();
            // Condition throws if ParseExpression has not run yet.
            result = result.Union(GetExpressionDependencyIdentifiers(Condition)).ToList();

            return result;
        }

        private ExpressionType GetType(ListProperty parentProperty)
        {
            ExpressionType type = null;
            if (parentProperty != null)
            {
                // The type is looked up in the record type when in a record scope, otherwise in
                // the global scope. Properties take precedence over variables, and the result is
                // null if neither is found.
                if (parentProperty.MyRecordType.IsProperty(PropertyName))
                    type = parentProperty.MyRecordType.GetProperty(PropertyName).Type;
                else if (parentProperty.MyRecordType.IsVariable(PropertyName))
                    type = parentProperty.MyRecordType.GetVariable(PropertyName).Type;
            }
            else
            {
                if (IdentifierInfo.IdentifierScope.IsProperty(PropertyName))
                    type = IdentifierInfo.IdentifierScope.GetProperty(PropertyName).Type;
                else if (IdentifierInfo.IdentifierScope.IsVariable(PropertyName))
                    type = IdentifierInfo.IdentifierScope.GetVariable(PropertyName).Type;
            }

            return type;
        }

        /// <summary>
        /// Parses the expression and the condition and stores them in the Expression and Condition properties.
        /// </summary>
        public override void ParseExpression(ListProperty parentProperty)
        {
            var type = GetType(parentProperty);
            // The value is checked against the target's own type, so an assignment that does not
            // match is rejected.
            _expression =
                ExtensionValidator.VerifyExpressionType(type,
                    ParseExpression(Expr, parentProperty, null), ValidationErrorContext, IdentifierInfo.IdentifierScope);

            _condition =
            ExtensionValidator.VerifyExpressionType(ExpressionType.BoolType,
                    ParseExpression(Cond, parentProperty, ConditionValidationErrorContext),
                    ConditionValidationErrorContext, IdentifierInfo.IdentifierScope);
        }

        /// <summary>
        /// Get the action the descriptor represents according to the defined specification.
        /// </summary>
        /// <returns>A string with the javascript code needed to represent the action</returns>
        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            string result;
            var type = GetType(parentProperty);

            string expr = ModifierFormat.Replace("{expr}",
                GetExpressionAsJavaScript(identifierInfo, parentProperty != null)); // value expression

            // handle 64-bit integers, decimals and doubles when using standard formatting
            string valueArg = "tmp";
            // Formatting helpers apply only to the bare expression. A custom format is assumed to
            // produce its own representation. This step dereferences type, so an unresolved target
            // throws here.
            if (ModifierFormat == "{expr}")
            {
                valueArg = type.BaseType == ExpressionType.TypeId.Integer ? "ValueExpr.FormatInt(tmp)" :
                    type.BaseType == ExpressionType.TypeId.Decimal ? "ValueExpr.FormatDecimal(tmp)" :
                    type.BaseType == ExpressionType.TypeId.Double ? "ValueExpr.FormatDouble(tmp)" :  
                    "tmp";
            }

            string condition;
            // if condition is true, we don't need a condition
            var cond = Condition as Expr.Constant;
            // A constant true condition drops the if-wrapper. Any other constant, or any
            // expression, is emitted as the guard.
            condition = cond != null && ((ConstantValue.Bool) cond.Item).Value ? null : GetExpressionAsJavaScript(Condition, identifierInfo, parentProperty != null); // condition expression to control the value expression


            if (ValueOnError == null)
            {
                result = "var tmp = " + expr + "; Actions.SetValueOf('" + PropertyName + "', " + valueArg + ", recordArgs, " + SetOnLoad.ToString().ToLower() + "); ";
            }
            else
            {
                result = "var tmp = " + expr + ";" +
                         "if ((typeof tmp === 'number' && isNaN(tmp)) || tmp == Infinity) " +
                         "Actions.SetValueOf('" + PropertyName + "', '" + ValueOnError + "', recordArgs, " + SetOnLoad.ToString().ToLower() + ");" +
                         "else " +
                         "Actions.SetValueOf('" + PropertyName + "', " + valueArg + ", recordArgs, " + SetOnLoad.ToString().ToLower() + ");";
            }

            if (condition != null)
                result = "if (" + condition + ") { " + result + " }";

            if (parentProperty != null)
                result = "$.each(" + GetRecordArgsString(parentProperty.Name) + ", function(index, recordArgs) { " + result +
                " });";
            else
                result = result.Replace("recordArgs", "undefined");

            return result;
        }
    }
}
