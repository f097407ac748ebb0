/*
 * A grid cell holds one control and forwards each layout pass to it. With no Content, the parse,
 * check and field passes do nothing, and the two reference passes fall back to the base's empty
 * sequences, so callers never receive null.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// One cell of a grid row; each pass goes on to its content.
    /// </summary>
    public class CellDefinition : LayoutElement
    {
        public ControlDefinition Content { get; set; }

        public override string ElementName => "Cell";

        public override void ParseLayouts(ParseLayoutArgs args) => Content?.ParseLayouts(args);

        /// <summary>
        /// A cell has no Visible attribute of its own; only its Content's Visible is checked.
        /// </summary>
        public override void Check(CheckLayoutArgs args) => Content?.Check(args);

        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
            => Content?.GetDisplayVarReferences(args) ?? base.GetDisplayVarReferences(args);

        public override IEnumerable<ActionReference> GetActionReferences(InfoFieldsDefinition infoFields)
            => Content?.GetActionReferences(infoFields) ?? base.GetActionReferences(infoFields);

        public override void GetReferencedFields(HashSet<FieldReference> fields) => Content?.GetReferencedFields(fields);
    }
}
