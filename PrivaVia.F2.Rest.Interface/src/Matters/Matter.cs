/*
 * Defines the XML shapes in which a matter travels over the REST interface. Matter carries the
 * full record of one matter version, with its parties, alerts, keywords and hypermedia links.
 * MatterStructure is a slimmer view that shares the same root element and adds the matter's
 * documents. The string constants are code values grouped by prefix, matching string-typed
 * properties such as Type, AccessLevel, Status, DeliveryType, MailType and DispatchStatus. Both
 * classes are property bags filled by the XML serializer or by callers, and neither holds logic
 * beyond creating collections.
 */
using PrivaVia.F2.Rest.Interface.Meta;
using PrivaVia.F2.Rest.Interface.Parties;
using Ramone;
using Ramone.MediaTypes.Atom;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Matters
{
    /// <summary>
    /// The root element takes the class name, Matter, in the casefile schema namespace.
    /// MatterStructure below declares the same name and namespace, so the type handed to the
    /// serializer, not the element, decides which shape is read.
    /// </summary>
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class Matter : IContextContainer
    {
        /// <summary>
        /// Creates every list except SecurityGroups and Versions, so callers can Add to them at
        /// once. Those two stay null on a new instance until they are assigned or read from XML,
        /// and code touching them has to check for null.
        /// </summary>
        public Matter()
        {
            Links = new AtomLinkList();
            Receivers = new List<PartyItem>();
            CcReceivers = new List<PartyItem>();
            BccReceivers = new List<PartyItem>();
            InvolvedParties = new List<PartyItem>();
            SupplementaryCaseWorkers = new List<AccessPartyItem>();
            Alerts = new List<Alert>();
            Keywords = new List<Enumeration>();
        }

        /// <summary>
        /// Codes for the Type property. Type is a plain string, so nothing in this class stops
        /// other values from being stored.
        /// </summary>
        public const string Type_Internal = "Internal";
        public const string Type_Inbound = "Inbound";
        public const string Type_Outbound = "Outbound";
        public const string Type_BOMSubmission = "BOMSubmission";
        public const string Type_BOMReply = "BOMReply";

        public const string Access_Involved = "Involved";
        public const string Access_Unit = "Unit";
        public const string Access_All = "All";

        /// <summary>
        /// Status_Closed and ExternalAccessCode_Closed share the text Closed, so the value alone
        /// does not show which group it belongs to.
        /// </summary>
        public const string Status_InProgress = "InProgress";
        public const string Status_Closed = "Closed";

        public const string ExternalAccessCode_Open = "Open";
        public const string ExternalAccessCode_PartlyOpen = "PartlyOpen";
        public const string ExternalAccessCode_Closed = "Closed";

        /// <summary>
        /// DeliveryType_None and DispatchStatus_None likewise share the text None.
        /// </summary>
        public const string DeliveryType_None = "None";
        public const string DeliveryType_EMail = "EMail";
        public const string DeliveryType_OutputManager = "OutputManager";
        public const string DeliveryType_DigitalMail = "DigitalMail";
        public const string DeliveryType_BOM = "BOM";
        public const string DeliveryType_ExternalRequisition = "ExternalRequisition";
        public const string DeliveryType_DistributedRequisitionAnswer = "DistributedRequisitionAnswer";
        public const string DeliveryType_DistributedRequisition = "DistributedRequisition";
        public const string DeliveryType_M4Mail = "M4Mail";
        public const string DeliveryType_DigitalMailV3 = "DigitalMailV3";

        /// <summary>
        /// The prefix ties these MailType codes to the DigitalMailV3 delivery type, but the class
        /// does not check that pairing.
        /// </summary>
        public const string DigitalMailV3MailType_CompanyMail = "CompanyMail";
        public const string DigitalMailV3MailType_AuthorityMail = "AuthorityMail";

        public const string DispatchStatus_None = "None";
        public const string DispatchStatus_Delayed = "Delayed";
        public const string DispatchStatus_Recalled = "Recalled";
        public const string DispatchStatus_ReadyToSend = "ReadyToSend";

        public long Id { get; set; }
        public long MatterNumber { get; set; }
        public int? CaseMatterNumber { get; set; }
        public int VersionNumber { get; set; }
        public bool IsActiveVersion { get; set; }

        public string Title { get; set; }
        /// <summary>
        /// CreatedDate and ModifiedDate are non-nullable, so the serializer always writes them, as
        /// DateTime.MinValue if they were never set; the nullable dates below can be absent
        /// instead.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public DateTime? BinnedDate { get; set; }
        public PartyItem ModifiedBy { get; set; }
        public PartyItem CreatedBy { get; set; }
        public string CaseNumber { get; set; }
        public string Text { get; set; }
        public string CprNumber { get; set; }
        public string Type { get; set; }
        public string AccessLevel { get; set; }
        public DateTime? Deadline { get; set; }
        public bool Archived { get; set; }
        public string Status { get; set; }
        public string PreviousCaseNumber { get; set; }
        public DateTime? LetterDate { get; set; }
        public DateTime? ReceivedDate { get; set; }
        public DateTime? SentDate { get; set; }
        public DateTime? ReminderDate { get; set; }

        public PartyItem Sender { get; set; }

        /// <summary>
        /// Each recipient list is written as a wrapper element named after the property, holding
        /// one Receiver, CcReceiver or BccReceiver element per party.
        /// </summary>
        [XmlArrayItem("Receiver")]
        public List<PartyItem> Receivers { get; set; }
        [XmlArrayItem("CcReceiver")]
        public List<PartyItem> CcReceivers { get; set; }
        [XmlArrayItem("BccReceiver")]
        public List<PartyItem> BccReceivers { get; set; }

        [XmlArrayItem("InvolvedParty")]
        public List<PartyItem> InvolvedParties { get; set; }
        public PartyItem Responsible { get; set; }

        [XmlArrayItem("SupplementaryCaseWorker")]
        public List<AccessPartyItem> SupplementaryCaseWorkers { get; set; }
        public bool SkipInboxForCaseWorkers { get; set; }
        public RawXmlString ExtensionData { get; set; }

        /// <summary>
        /// Not created by the constructor, so SecurityGroups is null on a new Matter until it is
        /// set or deserialized.
        /// </summary>
        [XmlArrayItem("PartyGroup")]
        public List<PartyGroupItem> SecurityGroups { get; set; }
        [XmlArrayItem("Alert")]
        public List<Alert> Alerts { get; set; }
        public Enumeration ExternalAccess { get; set; }
        public string DeliveryType { get; set; }
        public string MailType { get; set; }
        public string Navigaion { get; set; }
        [XmlArrayItem("Keyword")]
        public List<Enumeration> Keywords { get; set; }
        [XmlArrayItem("MatterVersion")]
        public List<VersionEntry> Versions { get; set; }
        /// <summary>
        /// XmlElement on the link list writes each link as a Link element directly under Matter,
        /// with no wrapping element.
        /// </summary>
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public string DispatchStatus { get; set; }

        public string DispatchRecallToken { get; set; }
    }

    /// <summary>
    /// Because this class uses the same root name and namespace as Matter, a Matter document can be
    /// read into this smaller shape. The serializer skips elements this class lacks, such as Text
    /// or Receivers, instead of failing on them.
    /// </summary>
    [XmlRoot("Matter", Namespace = "http://privavia.com/casefile/schema/")]
    public class MatterStructure
    {
        /// <summary>
        /// Only Links is created here, so Documents stays null until it is assigned or read.
        /// </summary>
        public MatterStructure()
        {
            Links = new AtomLinkList();
        }

        public long Id { get; set; }
        public long MatterNumber { get; set; }
        public int? CaseMatterNumber { get; set; }

        public string Title { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public PartyItem ModifiedBy { get; set; }
        public DateTime? BinnedDate { get; set; }
        public PartyItem Responsible { get; set; }
        public string CaseNumber { get; set; }
        public bool Archived { get; set; }
        public string CprNumber { get; set; }
        public DateTime? Deadline { get; set; }
        public string Status { get; set; }
        public DateTime? LetterDate { get; set; }
        public DateTime? ReceivedDate { get; set; }
        public DateTime? SentDate { get; set; }
        public DateTime? ReminderDate { get; set; }
        /// <summary>
        /// XmlArray and XmlArrayItem produce one Documents wrapper holding a Document element per
        /// entry.
        /// </summary>
        [XmlArray("Documents")]
        [XmlArrayItem("Document")]
        public List<PrivaVia.F2.Rest.Interface.Documents.DocumentStructure> Documents { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }
}
