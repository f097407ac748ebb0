/*
 * Describes a side bar holding panels read from Panel elements. Parsing and checking run the base
 * step, then each panel in order; display references do likewise, and field references come from
 * the panels alone. The side bar can also be turned into a stack panel holding the same panel
 * objects. Through the two interfaces, that stack panel is returned either wrapped in a new layout
 * definition or as a layout element.
 */
#nullable enable
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    public class SideBarDefinition : ControlDefinition, IHaveLayoutDefinitionTransformation, IHaveLayoutElementTransformation
    {
        [XmlElement("Panel")]
        public List<SideBar_PanelDefinition> Content { get; set; } = null!;
        
        public override void GetReferencedFields(HashSet<FieldReference> fields) {
            foreach (PanelDefinition p in Content) 
                p.GetReferencedFields(fields);
        }
        
        public override void ParseLayouts(ParseLayoutArgs args) {
            base.ParseLayouts(args);
            foreach (PanelDefinition p in Content)
                p.ParseLayouts(args);
        }

        public override void Check(CheckLayoutArgs args)
        {
            base.Check(args);
            foreach (var p in Content) 
                p.Check(args);
        }
        
        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            return base.GetDisplayVarReferences(args).Concat(Content.SelectMany(c => c.GetDisplayVarReferences(args)));
        }

        public StackPanelDefinition TransformToLayoutListDefinition()
        {
            // ToList copies the panel references into a new list typed as controls, so later
            // changes to the stack panel's list leave Content as it was.
            return new StackPanelDefinition
            {
                Content = Content.ToList<ControlDefinition>()
            };
        }

        LayoutDefinition IHaveLayoutDefinitionTransformation.TransformLayout()
        {
            return new LayoutDefinition(){Content = TransformToLayoutListDefinition()};
        }

        LayoutElement IHaveLayoutElementTransformation.TransformLayout() => TransformToLayoutListDefinition();
    }
}
