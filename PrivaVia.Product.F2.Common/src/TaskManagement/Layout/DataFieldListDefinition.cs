/*
 * A list of data fields checks its own Visible expression and then hands every layout pass to each
 * field in document order. Its display-variable references are its own, which are none because
 * neither ControlDefinition nor LayoutElement adds any, followed by those of the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// Layout element "DataFieldList": data fields shown one under the other.
    /// </summary>
    public class DataFieldListDefinition : ControlDefinition
    {
        [XmlElement("DataField")]
        public List<DataFieldDefinition> DataFields { get; set; }

        public override string ElementName => "DataFieldList";

        public override void ParseLayouts(ParseLayoutArgs args)
        {
            base.ParseLayouts(args);
            foreach (var f in DataFields.DefaultEmpty())
                f.ParseLayouts(args);
        }

        public override void Check(CheckLayoutArgs args)
        {
            // The Visible check runs before the fields, so its error, if any, is listed first in
            // args.Errors.
            base.Check(args);
            foreach (var f in DataFields.DefaultEmpty())
                f.Check(args);
        }

        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
            => base.GetDisplayVarReferences(args).Concat(DataFields.DefaultEmpty().SelectMany(f => f.GetDisplayVarReferences(args)));

        /// <summary>
        /// Only the fields are asked; the element's own Visible expression adds no field here.
        /// </summary>
        public override void GetReferencedFields(HashSet<FieldReference> fields)
        {
            foreach (var f in DataFields.DefaultEmpty())
                f.GetReferencedFields(fields);
        }
    }
}
