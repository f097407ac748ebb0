/*
 * A named enumeration with an id and title, its top-level items as Item elements, and hypermedia
 * links. No constructor is declared, so Items and Links start out null.
 */
using Ramone.MediaTypes.Atom;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.EnumerationItems
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class EnumerationType
    {
        public string Id { get; set; }
        public string Title { get; set; }

        [XmlArrayItem("Item")]
        public List<EnumerationItem> Items { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
