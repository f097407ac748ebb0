/*
 * One version of a matter: its number, whether it is the active version, and links, which start
 * out null.
 */
using Ramone.MediaTypes.Atom;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Matters
{
    public class VersionEntry
    {
        public int VersionNumber { get; set; }
        public bool IsActiveVersion { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
