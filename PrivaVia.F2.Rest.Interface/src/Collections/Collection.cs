/*
 * Titled collection of items, written with an Items wrapper holding Item elements and with links
 * directly under the root; the constructor creates both lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Ramone;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface.Collections
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class Collection
    {
        public string Title { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
        [XmlArray("Items"), XmlArrayItem("Item")]
        public List<CollectionItem> Items { get; set; }

        public Collection()
        {
            Links = new AtomLinkList();
            Items = new List<CollectionItem>();
        }
    }
}
