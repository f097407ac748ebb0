/*
 * Describes an editable data field and decides whether it appears as an auto-complete box, a
 * drop-down list or a radio-button list. Base parsing first sets Extension and FieldInfo, and then
 * ParseLayouts records the layout's read-only expression. Check validates the extension, item
 * visibility and the mix of AutoComplete and DisplayType. GetDisplayVarReferences gathers the
 * non-literal expressions so they can be evaluated. The display-type flags read FieldInfo, so they
 * give their final answer only after parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout.DataFieldExtensions;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields
{
    public class DataFieldDefinition : BaseDataFieldDefinition
    {
        /// <summary>
        /// Gets or sets the AutoComplete definition. This class has the following child classes:
        ///     AutoCompleteDefinition: A text-box with AutoComplete functionality
        ///     DropDownListDefinition: A readonly drop down list
        ///     RadioButtonListDefinition: A group of radio-buttons
        /// </summary>
        public AutoCompleteDefinition AutoComplete { get; set; }

        public DropDownListDefinition DropDownList { get; set; }

        /// <summary>
        /// Gets or sets whether the field is readonly.
        /// </summary>
        [XmlAttribute("ReadOnly")]
        public string ReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the display type, which may be overriden by infofields.
        /// Either "AutoComplete", "DropDownList", "RadioButtonList" or none.
        /// None causes the display type to be inferred from type and context.
        /// </summary>
        [XmlAttribute("DisplayType")]
        public string DisplayType { get; set; }

        public const string DisplayType_AutoComplete = "AutoComplete";
        public const string DisplayType_DropDownList = "DropDownList";
        public const string DisplayType_RadioButtonList = "RadioButtonList";

        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        [XmlAttribute("Orientation")]
        public string Orientation { get; set; }

        /// <summary>
        /// Read-only expression taken from the enclosing layout in ParseLayouts. It is used only
        /// when the field's own ReadOnly is null.
        /// </summary>
        [XmlIgnore]
        public string LayoutReadOnly { get; protected set; }

        #region DisplayType discriminator fields

        /// <summary>
        /// True when an AutoComplete element exists, or when either the layout DisplayType or the
        /// info field's DisplayType names AutoComplete.
        /// </summary>
        [XmlIgnore]
        public bool HasDisplayTypeAutoComplete => (this.AutoComplete != null || this.DisplayType == DisplayType_AutoComplete) ||
            (this.FieldInfo?.DisplayType == DisplayType_AutoComplete);

        /// <summary>
        /// Drop-down is the fallback. Without an AutoComplete element, a field that is neither
        /// auto-complete nor radio-button becomes a drop-down. For example, if both DisplayType
        /// values are null, this is true.
        /// </summary>
        [XmlIgnore]
        public bool HasDisplayTypeDropDownList => this.AutoComplete == null && (
            (this.DisplayType == DisplayType_DropDownList) ||
            (this.FieldInfo?.DisplayType == DisplayType_DropDownList) || 
            (!HasDisplayTypeAutoComplete && !HasDisplayTypeRadioButtonList)
            );

        /// <summary>
        /// An AutoComplete element overrides a RadioButtonList display type.
        /// </summary>
        [XmlIgnore]
        public bool HasDisplayTypeRadioButtonList => this.AutoComplete == null && (
        (this.DisplayType == DisplayType_RadioButtonList) ||
        (this.FieldInfo?.DisplayType == DisplayType_RadioButtonList));

        #endregion

        [XmlIgnore]
        public override string ElementName
        {
            get { return "DataField"; }
        }

        public override void GetReferencedFields(HashSet<FieldReference> fields)
        {
            base.GetReferencedFields(fields);
            DropDownList?.GetReferencedFields(fields);
        }
        /// <summary>
        /// Extension is only set during ParseLayouts, so that must run before this.
        /// </summary>
        public override string GetTitle() => Title ?? Extension.GetTitle() ?? "";

        public override void Check(CheckLayoutArgs args)
        {
            base.Check(args);
            Extension.Check(args);
            // Item visibility is checked against an enumeration. That is the field's own type if
            // it is an enumeration, or else the enum type of its set type. If neither resolves, an
            // error is added. Both successful paths return early, so the AutoComplete check below
            // does not run for them.
            if (FieldInfo?.ItemVisible != null)
            {
                var et = args.InfoFields.GetEnumerationType(FieldInfo.Type);
                if (et != null)
                {
                    this.FieldInfo.ItemVisible?.Check(args, this.FieldInfo, et);
                    return;
                }

                var st = args.InfoFields.GetSetType(FieldInfo.Type);
                if (st != null)
                {
                    et = args.InfoFields.GetEnumerationType(st.EnumType);
                    this.FieldInfo.ItemVisible?.Check(args, this.FieldInfo, et);
                    return;
                }

                args.Errors.Add("DataField '" + this.FieldInfo.Name + "' has an in " + args.ContextDescription);
            }

            if (this.AutoComplete != null)
            {
                // An AutoComplete element may only appear with no DisplayType, AutoComplete or
                // DropDownList. For example, RadioButtonList together with an AutoComplete element
                // adds an error.
                if(this.DisplayType != null && this.DisplayType != DisplayType_AutoComplete && this.DisplayType != DisplayType_DropDownList)
                {
                    args.Errors.Add($"A Datafield for '{this.Name}' has both an AutoComplete element and a DisplayType of '{this.DisplayType}'. These cannot be combined.");
                }
            }

			
        }

        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>>
            GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var r = base.GetDisplayVarReferences(args);
            if (IsVariable)
                r = r.Append(args.CreateDisplayPair(Name));
            // Literal "true" and "false" need no evaluation, so only expressions are added. The
            // layout value is used only when the field sets no ReadOnly; for example, ReadOnly
            // null with LayoutReadOnly set to an expression adds that expression.
            if (ReadOnly != null && ReadOnly != "true" && ReadOnly != "false")
                r = r.Append(args.CreateDisplayPair(ReadOnly));
            else if (ReadOnly == null && LayoutReadOnly != null && LayoutReadOnly != "true" && LayoutReadOnly != "false")
                r = r.Append(args.CreateDisplayPair(LayoutReadOnly));
            if (FieldInfo?.ItemVisible != null)
            {
                foreach (var e in FieldInfo.ItemVisible.GetExpressions())
                    r = r.Append(args.CreateDisplayPair(e));
            }
            if(AutoComplete?.Inputs != null)
            {
                foreach (var i in AutoComplete.Inputs)
                    if (i.Expression != null)
                        r = r.Append(args.CreateDisplayPair(i.Expression));
            }

            return r;
        }

        public override void ParseLayouts(ParseLayoutArgs args)
        {
            base.ParseLayouts(args);
            // Takes the last entry of LayoutReadonly, or null if it is empty.
            this.LayoutReadOnly = args.LayoutReadonly.LastOrDefault();
        }
    }
}
