/*
 * Describes merge fields in XML. A MergeFieldList holds a mixed list of single-valued MergeField
 * entries and MergeFieldOccurrences entries that carry several values under one key. Both entry
 * types derive from the abstract MergeFieldBase, which supplies the shared Key, Description and
 * MergeFieldType.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.MergeFields
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class MergeField : MergeFieldBase, IContextContainer
    {
        public string Value { get; set; }
        public string ValueType { get; set; }
    }

    /// <summary>
    /// Because this class is abstract, the serializer can only create the two subclasses registered
    /// on MergeFieldList.MergeFields.
    /// </summary>
    public abstract class MergeFieldBase : IContextContainer
    {
        public string Key { get; set; }
        public string Description { get; set; }
        public string MergeFieldType { get; set; }
    }

    [XmlRoot("MergeFields", Namespace = "http://privavia.com/casefile/schema/")]
    public class MergeFieldList : IContextContainer
    {
        public MergeFieldList()
        {
            Links = new AtomLinkList();
        }

        /// <summary>
        /// The element name picks the subclass: a MergeField element becomes a MergeField and a
        /// MergeFieldOccurrences element becomes a MergeFieldOccurrences. The constructor does not
        /// create this list, so it stays null until it is set or read.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("MergeField", typeof(MergeField))]
        [XmlArrayItem("MergeFieldOccurrences", typeof(MergeFieldOccurrences))]
        public List<MergeFieldBase> MergeFields { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class MergeFieldOccurrence : IContextContainer
    {
        public string Value { get; set; }
        public string ValueType { get; set; }
        public string MergeFieldType { get; set; }
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class MergeFieldOccurrences : MergeFieldBase, IContextContainer
    {
        public List<MergeFieldOccurrence> Occurrences { get; set; }
    }
}
