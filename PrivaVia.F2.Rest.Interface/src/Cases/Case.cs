/*
 * Case record as read from the casefile schema, with lookup values and parties given as
 * Enumeration and PartyItem objects rather than the codes and PartyReference values that
 * NewCaseArgs sends. Only Links is created by the constructor; the list properties stay null
 * unless their wrapper elements are present in the XML.
 */
using PrivaVia.F2.Rest.Interface.Meta;
using PrivaVia.F2.Rest.Interface.Parties;
using Ramone;
using Ramone.MediaTypes.Atom;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class Case : IContextContainer
    {
        /// <summary>
        /// Named external access codes; ExternalAccess is an Enumeration and is not checked against
        /// them here.
        /// </summary>
        public const string ExternalAccessCode_Open = "Open";
        public const string ExternalAccessCode_PartlyOpen = "PartlyOpen";
        public const string ExternalAccessCode_Closed = "Closed";

        public long Id { get; set; }
        public string CaseNumber { get; set; }
        public string Title { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public PartyItem ModifiedBy { get; set; }
        public string CprNumber { get; set; }
        public string ExternalId { get; set; }

        public string PreviousCaseNumber { get; set; }

        public Enumeration Keyword { get; set; }
        /// <summary>
        /// Serialized as a Keywords wrapper with one Keyword element per entry, next to the single
        /// Keyword field above.
        /// </summary>
        [XmlArrayItem("Keyword")]
        public List<Enumeration> Keywords { get; set; }

        public Enumeration JournalPlan { get; set; }
        public Enumeration ProcessInstruction { get; set; }
        public Enumeration DeletionAction { get; set; }
        public PartyItem Responsible { get; set; }
        public bool Closed { get; set; }
        /// <summary>
        /// Each link is written as a Link element directly under Case, with no wrapper.
        /// </summary>
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
        public String TaskGuideKey { get; set; }
        public RawXmlString ExtensionData { get; set; }
        [XmlArrayItem("PartyGroup")]
        public List<PartyGroupItem> SecurityGroups { get; set; }
        public Enumeration ExternalAccess { get; set; }
        public Enumeration ProgressCode { get; set; }
        [XmlArrayItem("InvolvedParty")]
        public List<PartyItem> InvolvedParties { get; set; }
        [XmlArrayItem("SupplementaryCaseWorker")]
        public List<PartyItem> SupplementaryCaseWorkers { get; set; }
        public DateTime? Deadline { get; set; }

        public string Navigaion { get; set; }

        public Case()
        {
            Links = new AtomLinkList();
        }
    }
}
