/*
 * Selects the AutoComplete hint, which is also the client control name.
 */
namespace F2ExtensionGenerator.Base.Specification.DisplayTypes
{
    public class AutoCompleteDisplayType : DisplayType
    {
        public override string UIHint => "AutoComplete";
    }
}
