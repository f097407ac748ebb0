/*
 * Fields root listing name and value pairs as repeated Field elements next to Link elements; the
 * constructor creates both lists empty.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Fields
{
    [XmlRoot("Fields", Namespace = "http://privavia.com/casefile/schema/")]
    public class FieldList : IContextContainer
    {
        public FieldList() 
        {
            Items = new List<Field>();
            Links = new AtomLinkList();
        }

        [XmlElement("Field")]
        public List<Field> Items { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
