/*
 * Relations of one case, read or written under a root element named Relations rather than the
 * class name.
 */
using System.Xml.Serialization;
using Ramone;
using System.Collections.Generic;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    [XmlRoot("Relations", Namespace = "http://privavia.com/casefile/schema/")]
    public class CaseRelationList : IContextContainer
    {
        public long CaseId { get; set; }
        public string CaseNumber { get; set; }
        public string CaseTitle { get; set; }
        /// <summary>
        /// Each item is a Relation element directly under the root; the constructor makes both
        /// lists empty rather than null.
        /// </summary>
        [XmlElement("Relation")]
        public List<CaseRelationItem> Relations { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public CaseRelationList()
        {
            Relations = new List<CaseRelationItem>();
            Links = new AtomLinkList();
        }
    }
}
