/*
 * One relation from a case to another case, naming the other case by id, number and title plus a
 * RelationType string.
 */
using System.Xml.Serialization;
using Ramone;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class CaseRelationItem : IContextContainer
    {
        /// <summary>
        /// Named RelationType values; the property is a free string and nothing here enforces them.
        /// </summary>
        public const string RelationType_Parent = "Parent";
        public const string RelationType_Child = "Child";
        public const string RelationType_Duplicated = "Duplicated";
        public const string RelationType_Related = "Related";

        public long CaseId { get; set; }
        public string CaseNumber { get; set; }
        public string CaseTitle { get; set; }
        public string RelationType { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public CaseRelationItem()
        {
            Links = new AtomLinkList();
        }
    }
}
