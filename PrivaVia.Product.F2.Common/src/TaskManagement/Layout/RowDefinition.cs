/*
 * Represents a row of cells read from Cell elements. Parsing, checking, display references and
 * action references each pass to every cell in list order, and action references follow those of
 * the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    public class RowDefinition : LayoutElement
    {
        [XmlElement("Cell")]
        public List<CellDefinition> Cells { get; set; } = null!;


        [XmlIgnore] public override string ElementName => "Row";

        public override void ParseLayouts(ParseLayoutArgs args)
        {
            foreach (var cell in Cells)
            {
                cell.ParseLayouts(args);
            }
        }

        public override void Check(CheckLayoutArgs args)
        {
            foreach (var cell in Cells)
            {
                cell.Check(args);
            }
        }
        
        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            // Flattens each cell's references into one lazy sequence, so cells are queried only
            // when the result is enumerated.
            return Cells.SelectMany(c => c.GetDisplayVarReferences(args));
        }
        
        public override IEnumerable<ActionReference> GetActionReferences(InfoFieldsDefinition infoFields)
        {
            return base.GetActionReferences(infoFields).ConcatDefaultEmpty(Cells?.SelectMany(r => r.GetActionReferences(infoFields)));
        }
        
    }
}
