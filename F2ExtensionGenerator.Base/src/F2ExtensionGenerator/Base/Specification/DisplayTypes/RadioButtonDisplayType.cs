/*
 * Shows a property as a radio-button list and keeps the list's orientation alongside the hint.
 */
using PrivaVia.F2.SelfService.Common.DataTypes;

namespace F2ExtensionGenerator.Base.Specification.DisplayTypes
{
    public class RadioButtonDisplayType : DisplayType
    {
        public OrientationType Orientation { get; private set; }

        public RadioButtonDisplayType(OrientationType orientation)
        {
            Orientation = orientation;
        }

        /// <summary>
        /// JavaScriptName is not overridden, so the client control name is RadioButtonList too.
        /// </summary>
        public override string UIHint => "RadioButtonList";
    }
}
