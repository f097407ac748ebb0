/*
 * A drop-down on a data field whose choices come from a list field named by Source.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// A data field whose choices are the records of the list field named Source.
    /// </summary>
    public class DropDownListDefinition
    {
        [XmlAttribute("Source")]
        public string Source { get; set; }

        public void Check(CheckLayoutArgs args, BaseFieldDefinition parent)
        {
            // Fails when Source is empty, when no InfoFields are given, or when Source does not
            // resolve to a list type, each giving the same single message.
            if (string.IsNullOrEmpty(Source) || args.InfoFields?.GetListTypeFromListFieldName(Source, false) == null)
                args.Errors.Add($"The DropDownList of DataField '{parent.Name}' needs a Source naming a list field ({args.ContextDescription}).");
        }

        public void GetReferencedFields(HashSet<FieldReference> fields)
        {
            // Source is recorded even when Check would reject it, as long as it is non-empty.
            if (!string.IsNullOrEmpty(Source))
                fields.Add(new FieldReference(Source, FieldReference.ReferenceType.ListField));
        }
    }
}
