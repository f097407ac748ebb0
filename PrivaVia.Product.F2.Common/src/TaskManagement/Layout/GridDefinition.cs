/*
 * A grid of rows of cells checks its own Visible expression and then passes every layout pass to
 * each row in order. The reference passes concatenate its own empty base sequence with the rows'
 * results, so a grid with no rows yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// Layout element "Grid": rows of cells; each pass goes on to every row.
    /// </summary>
    public class GridDefinition : ControlDefinition
    {
        [XmlElement("Row")]
        public List<RowDefinition> Rows { get; set; }

        public override string ElementName => "Grid";

        public override void ParseLayouts(ParseLayoutArgs args)
        {
            base.ParseLayouts(args);
            foreach (var row in Rows.DefaultEmpty())
                row.ParseLayouts(args);
        }

        public override void Check(CheckLayoutArgs args)
        {
            // Visible is checked before any row, so its error comes first in args.Errors.
            base.Check(args);
            foreach (var row in Rows.DefaultEmpty())
                row.Check(args);
        }

        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
            => base.GetDisplayVarReferences(args).Concat(Rows.DefaultEmpty().SelectMany(r => r.GetDisplayVarReferences(args)));

        public override IEnumerable<ActionReference> GetActionReferences(InfoFieldsDefinition infoFields)
            => base.GetActionReferences(infoFields).Concat(Rows.DefaultEmpty().SelectMany(r => r.GetActionReferences(infoFields)));

        public override void GetReferencedFields(HashSet<FieldReference> fields)
        {
            // Referenced fields are gathered straight from the cells, bypassing RowDefinition;
            // each cell adds its content's fields to the shared set.
            foreach (var cell in Rows.DefaultEmpty().SelectMany(r => r.Cells.DefaultEmpty()))
                cell.GetReferencedFields(fields);
        }
    }
}
