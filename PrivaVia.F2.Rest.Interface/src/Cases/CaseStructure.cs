/*
 * Case with its matters nested inside; it binds the same root name, Case, and namespace as the
 * Case class, so the type chosen for deserialization decides which shape is read.
 */
using PrivaVia.F2.Rest.Interface.Matters;
using PrivaVia.F2.Rest.Interface.Parties;
using Ramone.MediaTypes.Atom;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    [XmlRoot("Case", Namespace = "http://privavia.com/casefile/schema/")]
    public class CaseStructure
    {
        public Int64 Id { get; set; }
        public string CaseNumber { get; set; }
        public string Title { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public PartyItem ModifiedBy { get; set; }
        public PartyItem Responsible { get; set; }
        /// <summary>
        /// Matters is wrapped in a Matters element with one Matter element each, and is null when
        /// the wrapper is absent.
        /// </summary>
        [XmlArrayItem("Matter")]
        [XmlArray("Matters")]
        public List<MatterStructure> Matters { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public CaseStructure()
        {
            Links = new AtomLinkList();
        }
    }
}
