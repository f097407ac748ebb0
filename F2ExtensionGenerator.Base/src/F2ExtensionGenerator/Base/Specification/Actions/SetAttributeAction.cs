/*
 * Emits client code that evaluates a string expression and writes the result to an attribute of a
 * sub-element of the named container. Inside a list, the expression runs once per record.
 */
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    public class SetAttributeAction : Action
    {

        public string AttributeName { get; set; }
        public string SubElementName { get; set; }

        public SetAttributeAction(IExtensionIdentifierInfo identifierInfo, string containerName, string expr, string recordName, string attributeName, string subElementName) : base(identifierInfo, containerName, expr, recordName)
        {
            AttributeName = attributeName;
            SubElementName = subElementName;
        }

        public override string ElementName => "Attribute";

        public override ExpressionType ExpectedExpressionType => ExpressionType.StringType;

        public override string ValidationErrorContext => $"The '{AttributeName}' expression for 'Image element'";

        /// <summary>
        /// With PropertyName "Logo", AttributeName "src" and SubElementName "img" outside a list,
        /// this gives "var tmp = &lt;expr&gt;; Actions.SetAttribute('Logo', 'src', 'img', tmp);".
        /// In a list, the same code runs in $.each with recordArgs, and the expression renders in
        /// list mode.
        /// </summary>
        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            var action = GetExpressionAsJavaScript(IdentifierInfo, parentProperty != null);
            if (parentProperty != null)
                return $"$.each({GetRecordArgsString(parentProperty.Name)}, function(index, recordArgs) {{ var tmp = {action}; Actions.SetAttribute('{PropertyName}', '{AttributeName}', '{SubElementName}', tmp, recordArgs); }});";
            return $"var tmp = {action}; Actions.SetAttribute('{PropertyName}', '{AttributeName}', '{SubElementName}', tmp);";
        }
    }
}
