/*
 * Selects the DropDownList hint, which is also the client control name.
 */
namespace F2ExtensionGenerator.Base.Specification.DisplayTypes
{
    public class DropDownListDisplayType : DisplayType
    {
        public override string UIHint => "DropDownList";
    }
}
