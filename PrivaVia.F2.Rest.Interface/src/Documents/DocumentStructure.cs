/*
 * A lighter document model with identity, title, modification details, file type, content type,
 * size and links, but no description or type fields. It has no XmlRoot, so as a root element it
 * serializes under its class name.
 */
using PrivaVia.F2.Rest.Interface.EnumerationItems;
using PrivaVia.F2.Rest.Interface.Parties;
using Ramone.MediaTypes.Atom;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Documents
{
    public class DocumentStructure
    {
        public DocumentStructure()
        {
            Links = new AtomLinkList();
        }

        public long Id { get; set; }
        public string Title { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public PartyItem ModifiedBy { get; set; }
        public string FileType { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
