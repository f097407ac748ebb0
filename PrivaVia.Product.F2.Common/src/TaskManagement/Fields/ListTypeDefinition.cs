/*
 * A list type naming the record type of its entries; equality and hashing use only that record
 * type name, so list types with different names over the same record compare equal.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using System.Xml.Serialization;

    public class ListTypeDefinition : InfoTypeDefinition
    {
        [XmlAttribute("Type")]
        public string RecordType { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ListTypeDefinition;
            if (other is null) return false;
            return RecordType == other.RecordType;
        }

        public override int GetHashCode() => RecordType.GetHashCode();
    }
}
