/*
 * Outcome for one matter in a case deletion; it has no XmlRoot and is nested as MatterResult items
 * in both delete result types.
 */
using PrivaVia.F2.Rest.Interface.Parties;
using System.Xml.Serialization;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    public class DeleteCaseMatterResult
    {
        public bool Success { get; set; }
        public long Id { get; set; }
        /// <summary>
        /// Nullable, so a missing number reads as null instead of 0.
        /// </summary>
        public int? MatterNumber { get; set; }
        public string Title { get; set; }
        public PartyItem Creator { get; set; }
        public PartyItem Responsible { get; set; }
        public string DeleteResult { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; } = new AtomLinkList();
    }
}
