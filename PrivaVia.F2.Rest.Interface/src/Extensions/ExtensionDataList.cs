/*
 * Extensions root that wraps extension data entries as repeated Extension elements beside the Link
 * elements. Both lists start empty, so an instance can be filled or serialized straight away.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlRoot("Extensions", Namespace = "http://privavia.com/casefile/schema/")]
    public class ExtensionDataList : IContextContainer
    {
        public ExtensionDataList() 
        {
            Items = new List<ExtensionData>();
            Links = new AtomLinkList();
        }

        [XmlElement("Extension")]
        public List<ExtensionData> Items { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
