using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    /// <summary>
    /// Generates script that toggles a field's read-only state from a boolean condition. The page
    /// number is passed through to the script.
    /// </summary>
    public class SetReadOnlyAction : Action
    {
        public string ParentName { get; set; }
        public int PageNo { get; set; }

        /// <summary>
        /// XML name of the element for this type of action.<br />
        /// Example: ReadOnly
        /// </summary>
        public override string ElementName
        {
            get { return "ReadOnly"; }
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
        /// Example: The readonly condition expression for a Datafield containing 'Button1'
        /// </summary>
        public override string ValidationErrorContext
        {
            get { return "The readonly expression for a Datafield containing '" + PropertyName + "'"; }
        }

        /// <summary>
        /// Constructs a new parsed SetReadOnlyAction. The expression will be parsed, but the type check will not
        /// be done until ParseExpression is called.
        /// </summary>
        /// <param name="identifierInfo"></param>
        /// <param name="propertyName"></param>
        /// <param name="expr">The readonly expression for this datafield</param>
        /// <param name="parentName">target record type</param>
        /// <param name="recordName">Record type reference, eg. HelpText </param>
        public SetReadOnlyAction(IExtensionIdentifierInfo identifierInfo, string propertyName, string expr, string parentName, string recordName)
            : base(identifierInfo, propertyName, expr, recordName)
        {
            ParentName = parentName;
        }

        /// <summary>
        /// Get the action the descriptor represents according to the defined specification.
        /// </summary>
        /// <returns>A string with the javascript code needed to represent the action</returns>
        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            if (parentProperty != null)
            {
                // In a record scope, only the action whose ParentName matches the record emits
                // script. Other records get null.
                if (parentProperty.Name != ParentName)
                {
                    return null;
                }
            }

            string expr = GetExpressionAsJavaScript(identifierInfo, parentProperty != null);

            if (parentProperty != null)
            {
                // The braces are doubled because the string goes through string.Format. PageNo
                // defaults to 0 unless it is set.
                return string.Format("$.each({0}, function(index, recordArgs) {{ var tmp = {1}; Actions.SetReadOnly('{2}', tmp, {3}, recordArgs) }});", GetRecordArgsString(parentProperty.Name), expr, PropertyName, PageNo);
            }

            return string.Format("var tmp = {0}; Actions.SetReadOnly('{1}', tmp, {2});", expr, PropertyName, PageNo);
        }
    }
}
