using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    /// <summary>
    /// An expression of a product: "IsOrdered" (bool) or "Price" (decimal). It is evaluated in the
    /// generated model, so it has no client-side action.
    /// </summary>
    public class BasicAction : Action
    {
        private readonly string _elementName;

        public BasicAction(IExtensionIdentifierInfo identifierInfo, string propertyName, string expr, string recordName, string elementName)
            : base(identifierInfo, propertyName, expr, recordName)
        {
            _elementName = elementName;
        }

        public override string ElementName => _elementName;

        public override ExpressionType ExpectedExpressionType => _elementName == "Price" ? ExpressionType.DecimalType : ExpressionType.BoolType;

        public override string ValidationErrorContext => "The '" + _elementName + "' expression for the product '" + PropertyName + "'";

        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty) => "";
    }
}
