using PrivaVia.F2.UIRules.Utility.Types;

namespace F2ExtensionGenerator.Base.Specification.Properties
{
    /// <summary>
    /// A property of a built-in type (int, string, date, bool, e-mail, ...).
    /// </summary>
    public class SimpleProperty : Property
    {
        public SimpleProperty(IExtensionIdentifierInfo identifierInfo, string name, string title, ExpressionType type,
            string clrTypeName, string defaultValue, string recordName, bool isConstant = false)
            : base(identifierInfo, name, title, type, clrTypeName, defaultValue, recordName, isConstant)
        {
        }
    }
}
