/*
 * Records root listing record summaries as repeated Record elements alongside Link elements; both
 * lists start empty. Each item holds only an id, a name and links, not the record's fields.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlRoot("Records", Namespace = "http://privavia.com/casefile/schema/")]
    public class RecordSet : IContextContainer
    {
        public RecordSet() 
        {
            Items = new List<RecordSetItem>();
            Links = new AtomLinkList();
        }

        [XmlElement("Record")]
        public List<RecordSetItem> Items { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
