using SetType = F2ExtensionGenerator.Base.Specification.Types.SetType;

namespace F2ExtensionGenerator.Base.Specification.Properties
{
    /// <summary>
    /// A property whose value is a set of enumeration items; the model holds a class with one bool
    /// per item.
    /// </summary>
    public class SetProperty : Property
    {
        public SetProperty(IExtensionIdentifierInfo identifierInfo, string name, string title, string defaultValue,
            SetType type, string recordName, bool isConstant)
            : base(identifierInfo, name, title, type, type.Name, defaultValue, recordName, isConstant)
        {
        }

        protected override string CreateInitializer() => " = new " + ClrTypeName + "();";
    }
}
