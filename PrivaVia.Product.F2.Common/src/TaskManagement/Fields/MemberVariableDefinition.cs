/*
 * A variable that is a member of a record type; after loading, post-processing records both the
 * file name and the name of the record type that contains it.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using System.Xml.Serialization;

    public class MemberVariableDefinition : FieldsVariableDefinition
    {
        [XmlIgnore]
        public string ParentRecordType { get; set; }

        public override void PostProcessVariable(string fileName, string parentRecordType)
        {
            base.PostProcessVariable(fileName, parentRecordType);
            ParentRecordType = parentRecordType;
        }
    }
}
