/*
 * A coded value with title, path, code, abbreviation and links, returned wherever the interface
 * exposes a category, keyword or access setting such as Meeting.Category or Matter.Keywords.
 */
using PrivaVia.F2.Rest.Interface;
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Meta
{
    [XmlRootAttribute(Namespace = "http://privavia.com/casefile/schema/")]
    public class Enumeration : IContextContainer
    {
        public Enumeration()
        {
            Links = new AtomLinkList();
        }

        public string Title { get; set; }
        public string Path { get; set; }
        public string Code { get; set; }
        public string Abbreviation { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
