using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    /// <summary>
    /// Generates script that marks a field required while its boolean condition holds. In a record
    /// scope it is applied to every record.
    /// </summary>
    public class SetRequiredAction : Action
    {
        public const string XmlName = "Required";

        /// <summary>
        /// XML name of the element for this type of action.<br />
        /// Example: Hide
        /// </summary>
        public override string ElementName
        {
            get { return XmlName; }
        }

        /// <summary>
        /// The expected expression result type. 
        /// Will be type checked during parsing and validation.
        /// </summary>
        public override ExpressionType ExpectedExpressionType
        {
            get { return ExpressionType.BoolType; }
        }

        /// <summary>
        /// Friendly description used when validation fails to explain the context of the error, i.e. generally
        /// what kind of action the descriptor is.<br />
        /// Example: The hide condition expression for a Datafield containing 'Button1'
        /// </summary>
        public override string ValidationErrorContext
        {
            get { return "The 'required' expression for '" + PropertyName + "'"; }
        }

        /// <summary>
        /// Constructs a new parsed SetRequiredAction. The expression will be parsed, but the type check will not
        /// be done until ParseExpression is called.
        /// </summary>
        /// <param name="identifierInfo"></param>
        /// <param name="propertyName">The property name is used to generate the name of the Required expression</param>
        /// <param name="expr">Expr is the required expression. This describes when the name container is required</param>
        public SetRequiredAction(IExtensionIdentifierInfo identifierInfo, string propertyName, string expr, string recordName)
            : base(identifierInfo, propertyName, expr, recordName)
        {
        }

        /// <summary>
        /// Get the action the descriptor represents according to the defined specification.
        /// </summary>
        /// <returns>A string with the javascript code needed to represent the action</returns>
        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            var expr = GetExpressionAsJavaScript(identifierInfo, parentProperty != null);

            if (parentProperty != null)
            {
                return "$.each(" + GetRecordArgsString(parentProperty.Name) + ", function(index, recordArgs) { var tmp = " + expr + "; Actions.SetRequired('" + PropertyName + "', tmp, recordArgs); });";
            }

            return "var tmp = " + expr + "; Actions.SetRequired('" + PropertyName + "', tmp);";
        }
    }
}
