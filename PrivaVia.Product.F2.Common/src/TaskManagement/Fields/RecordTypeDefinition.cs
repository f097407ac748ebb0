/*
 * Describes a record type read from XML: optional writable, add-record and delete-record access
 * expressions, member variables, and member fields taken from either a Fields or a Properties
 * element. Members chooses between those two lists, and PostProcessType passes the file name and
 * this type's name on to each member field and variable after the base post-processing.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    public class RecordTypeDefinition: InfoTypeDefinition
    {
        [XmlElement("Writable")]
        public ExpressionDefinition Writable { get; set; }

        [XmlElement("AddRecordAccess")]
        public ExpressionDefinition AddRecordAccess { get; set; }

        [XmlElement("DeleteRecordAccess")]
        public ExpressionDefinition DeleteRecordAccess { get; set; }

        [XmlArray("Variables")]
        [XmlArrayItem("Variable")]
        public List<MemberVariableDefinition> Variables { get; set; }

        [XmlArray("Fields")]
        [XmlArrayItem("Field")]
        public List<MemberFieldDefinition> TmpMembers { get; set; }

        [XmlIgnore]
        public List<MemberFieldDefinition> Members {
            get {
                // A non-empty Properties list wins; otherwise the Fields list is returned,
                // including when Properties is null. A document that has both therefore exposes
                // only Properties through Members.
                if (PropertyMembers?.Count > 0) 
                    return PropertyMembers;
                else
                    return TmpMembers;
            }
            set
            {
                // The setter follows the same rule: assigning replaces Properties only when it
                // currently has items, and otherwise the value goes to the Fields list.
                if (PropertyMembers?.Count > 0)
                    PropertyMembers = value;
                else
                    TmpMembers = value;
            } 
        } 

        [XmlArray("Properties")]
        [XmlArrayItem("Property")]
        public List<MemberFieldDefinition> PropertyMembers { get; set; }

        public RecordTypeDefinition()
        {
            // PropertyMembers is still null at this point, so this assignment initializes the
            // Fields list.
            Members = new List<MemberFieldDefinition>();
            Variables = new List<MemberVariableDefinition>();
        }

        public override void PostProcessType(string fileName)
        {
            base.PostProcessType(fileName);
            // Member fields receive this type's Name as their owner argument; a null Members or
            // Variables list would throw here.
            Members.ForEach(m => m.PostProcessField(fileName, Name));
            Variables.ForEach(f => f.PostProcessVariable(fileName, Name));
        }
    }
}
