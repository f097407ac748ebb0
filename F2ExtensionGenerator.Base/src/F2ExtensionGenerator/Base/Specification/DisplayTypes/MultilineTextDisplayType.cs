/*
 * Selects the MultilineText hint, which is also the client control name.
 */
namespace F2ExtensionGenerator.Base.Specification.DisplayTypes
{
    public class MultilineTextDisplayType : DisplayType
    {
        public override string UIHint => "MultilineText";
    }
}
