/*
 * A field that is a member of a record type; after loading, post-processing records both the file
 * name and the name of the record type that contains it.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using System.Xml.Serialization;

    public class MemberFieldDefinition : InfoFieldDefinition
    {
        [XmlIgnore]
        public string ParentRecordType { get; set; }

        public override void PostProcessField(string fileName, string parentRecordType)
        {
            base.PostProcessField(fileName, parentRecordType);
            ParentRecordType = parentRecordType;
        }
    }
}
