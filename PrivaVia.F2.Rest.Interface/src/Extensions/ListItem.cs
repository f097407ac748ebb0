/*
 * Entry naming a list through an XML name attribute, alongside links that start as an empty list.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    public class ListItem : IContextContainer
    {
        public ListItem()
        {
            Links = new AtomLinkList();
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
