/*
 * Selects the DatePicker hint, which is also the client control name.
 */
namespace F2ExtensionGenerator.Base.Specification.DisplayTypes
{
    public class DatePickerDisplayType : DisplayType
    {
        public override string UIHint => "DatePicker";
    }
}
