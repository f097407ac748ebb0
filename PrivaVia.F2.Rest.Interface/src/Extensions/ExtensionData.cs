/*
 * One extension's stored data, keyed by a process name. The data is held as a RawXmlString, and
 * the links start as an empty list.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class ExtensionData : IContextContainer
    {
        public ExtensionData() 
        {
            Links = new AtomLinkList();
        }

        public string ProcessName { get; set; }
        public RawXmlString Data { get; set; }
        
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
