/*
 * Summary entry for one record: its id, its name and links, with the link list created empty by
 * the constructor.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    public class RecordSetItem : IContextContainer
    {
        public RecordSetItem()
        {
            Links = new AtomLinkList();
        }

        public long Id { get; set; }
        public string Name { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
