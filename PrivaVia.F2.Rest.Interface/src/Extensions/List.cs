/*
 * List root holding a name, its rows as Row elements inside a Rows wrapper, and links. The
 * constructor creates both Rows and Links as empty lists before any content is added.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlRoot("List", Namespace = "http://privavia.com/casefile/schema/")]
    public class List : IContextContainer
    {
        public List() 
        {
            Rows = new List<Row>();
            Links = new AtomLinkList();
        }

        public string Name { get; set; }

        [XmlArray("Rows")]
        [XmlArrayItem("Row")]
        public List<Row> Rows { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
