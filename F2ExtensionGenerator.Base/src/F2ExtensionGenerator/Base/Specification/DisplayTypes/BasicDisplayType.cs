/*
 * Selects the Text hint, which is also the client control name.
 */
namespace F2ExtensionGenerator.Base.Specification.DisplayTypes
{
    public class BasicDisplayType : DisplayType
    {
        public override string UIHint => "Text";
    }
}
