/*
 * Describes a titled panel that wraps one child control, plus the argument bag passed along while
 * layouts are parsed. Parsing, checking and reference gathering each run the base step and then
 * recurse into Content. An optional ReadOnly expression is added to the shared LayoutReadonly list
 * before Content is parsed and removed after. Nested controls therefore see every enclosing
 * expression, while siblings of the panel do not. Checking rejects ReadOnly inside a read-only
 * context.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.GuideVars;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    public class PanelDefinition : ControlDefinition
    {
        /// <summary>
        /// Name and Title share one value: setting either replaces the other, so the XML may use
        /// either attribute.
        /// </summary>
        [XmlAttribute("Name")]
        public string? Name
        {
            get => Title;
            set => Title = value;
        }

        [XmlAttribute("Title")]
        public string? Title { get; set; }

        public ControlDefinition? Content { get; set; }

        [XmlIgnore] public override string ElementName => "Panel";

        [XmlAttribute("Style")]
        public StyleEnum Style { get; set; }

        [XmlAttribute("ReadOnly")]
        public string? ReadOnly { get; set; }

        public override void ParseLayouts(ParseLayoutArgs args)
        {
            base.ParseLayouts(args);
            bool hasReadonly = ReadOnly != null;
            if (hasReadonly) args.LayoutReadonly.Add(ReadOnly!);
            Content?.ParseLayouts(args);
            // Removes the last entry, which is the one added above, because nested panels and
            // stack panels restore the list the same way before returning.
            if (hasReadonly) args.LayoutReadonly.RemoveAt(args.LayoutReadonly.Count - 1);
        }

        public override void Check(CheckLayoutArgs args)
        {
            base.Check(args);
            // A read-only context makes any ReadOnly attribute an error; the expression is still
            // checked as a bool below.
            if (args.IsReadOnlyContext && ReadOnly != null)
                args.Errors.Add(
                    "Panel element may not use 'ReadOnly' attribute in a context that is read only (" +
                    args.ContextDescription + ")");
            
            args.CheckVar(new CheckVarArgs(ReadOnly, false, "bool", "Panel readonly expression", args.RecordScopes, args.Errors));
            Content?.Check(args);
            args.CheckLocalization(Title, " in Panel Title");
        }
        
        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var baseResult = base.GetDisplayVarReferences(args);
            return Content == null ? baseResult : baseResult.Concat(Content.GetDisplayVarReferences(args)); 
        }
        
        public override IEnumerable<ActionReference> GetActionReferences(InfoFieldsDefinition infoFields)
        {
            return base.GetActionReferences(infoFields).ConcatDefaultEmpty(Content?.GetActionReferences(infoFields));
        }
        
        public override void GetReferencedFields(HashSet<FieldReference> fields)
        {
            Content?.GetReferencedFields(fields);
        }

        public enum StyleEnum
        {
            Section,
            Card
        }
    }


    /// <summary>
    /// Carries state through one parse of a layout tree; properties initialised to null! must be
    /// filled in by the caller before parsing starts.
    /// </summary>
    public class ParseLayoutArgs
    {
        public InfoFieldsDefinition InfoFields { get; set; } = null!;
        public GuideVarReferences GuideVars { get; set; } = null!;
        public bool AddWritableToReadOnly { get; set; }

        public bool IsReadOnlyContext { get; set; } = false;

        public bool ParentHasExcludeWritable { get; set; } = false;
        public Stack<InfoFieldDefinition> ListScopes { get; set; } = null!;
        public string? ContextDescription { get; set; } = null!;
        public List<string> LayoutReadonly { get; set; } = null!;
        public List<string> Errors { get; set; } = null!;
    }
}
