namespace F2ExtensionGenerator.Base.Specification.Types
{
    public class SetType : PrivaVia.F2.UIRules.Utility.Types.SetType
    {
        public SetType(string name, EnumerationType enumeration) : base(name, enumeration)
        {
        }
    }
}
