/*
 * Selects the Checkbox hint, which is also the client control name.
 */
namespace F2ExtensionGenerator.Base.Specification.DisplayTypes
{
    public class CheckboxDisplayType : DisplayType
    {
        public override string UIHint => "Checkbox";
    }
}
