/*
 * One entry in a Collection, identified by a string Id rather than a number, with its own links.
 */
using System.Xml.Serialization;
using Ramone;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface.Collections
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class CollectionItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public CollectionItem()
        {
            Links = new AtomLinkList();
        }
    }
}
