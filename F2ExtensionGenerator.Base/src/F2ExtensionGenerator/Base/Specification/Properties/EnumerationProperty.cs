using EnumerationType = F2ExtensionGenerator.Base.Specification.Types.EnumerationType;

namespace F2ExtensionGenerator.Base.Specification.Properties
{
    /// <summary>
    /// A property whose value is one item of an enumeration; the model holds the item's value.
    /// </summary>
    public class EnumerationProperty : Property
    {
        public EnumerationProperty(IExtensionIdentifierInfo identifierInfo, string name, string title, string defaultValue,
            EnumerationType type, string recordName)
            : base(identifierInfo, name, title, type, type.Name + "?", defaultValue, recordName, false)
        {
        }
    }
}
