/*
 * Request and result bodies for matter operations: deleting a matter, adding an alert, setting a
 * matter's case and responsible party, and creating a new matter. The argument types identify
 * parties through PartyReference lookups. Alert, which appears inside Matter.Alerts, carries a
 * resolved PartyItem with links instead. All of them are serializer property bags with no logic of
 * their own.
 */
using PrivaVia.F2.Rest.Interface.Parties;
using Ramone;
using Ramone.MediaTypes.Atom;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Matters
{
    [XmlRootAttribute(Namespace = "http://privavia.com/casefile/schema/")]
    public class DeleteMatterArgs
    {
        public bool GenerateReportForDeletedItems { get; set; }
        public string DeleteReason { get; set; }
    }

    [XmlRootAttribute(Namespace = "http://privavia.com/casefile/schema/")]
    public class DeleteMatterResult
    {
        /// <summary>
        /// The deletion and the report each have their own flag and message pair, so a caller can
        /// check each outcome separately.
        /// </summary>
        public bool MatterDeleted { get; set; }
        public string DeleteErrorMessage { get; set; }
        public bool ReportFailed { get; set; }
        public string ReportErrorMessage { get; set; }

        /// <summary>
        /// Initialized inline, so a freshly created result already has an empty link list.
        /// </summary>
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; } = new AtomLinkList();
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NewAlertArgs
    {
        public string Type { get; set; }
        public string Description { get; set; }
        public PartyReference User { get; set; }
    }

    /// <summary>
    /// Alert has no XmlRoot of its own; it is written as an Alert item inside the Matter.Alerts
    /// wrapper.
    /// </summary>
    public class Alert : IContextContainer
    {
        public Alert()
        {
            Links = new AtomLinkList();
        }

        public string Type { get; set; }
        public string Description { get; set; }
        public PartyItem User { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

    }
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class SetMatterCaseArgs
    {
        public string CaseNumber { get; set; }
        /// <summary>
        /// Being nullable, leaving this unset is a separate state from an explicit false.
        /// </summary>
        public bool? InheritNewCaseSecurityGroups { get; set; }
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class SetMatterResponsibleArgs
    {
        public PartyReference Responsible { get; set; }
    }

    /// <summary>
    /// Unlike Matter, none of these lists is created by a constructor, so any list the caller does
    /// not set stays null.
    /// </summary>
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NewMatterArgs
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string CprNumber { get; set; }
        public string AccessLevel { get; set; }
        public DateTime? Deadline { get; set; }
        public bool Archived { get; set; }
        public string Status { get; set; }
        public string PreviousCaseNumber { get; set; }
        public DateTime? LetterDate { get; set; }
        public DateTime? ReceivedDate { get; set; }
        public DateTime? SentDate { get; set; }
        public DateTime? ReminderDate { get; set; }

        /// <summary>
        /// Parties are given as PartyReference lookups, not as the PartyItem records that a Matter
        /// returns.
        /// </summary>
        public PartyReference Responsible { get; set; }


        public PartyReference Sender { get; set; }
        public List<PartyReference> Receivers { get; set; }
        public List<PartyReference> CcReceivers { get; set; }
        public List<PartyReference> BccReceivers { get; set; }
        public List<PartyReference> InvolvedPartiers { get; set; }

        public List<PartyReference> SupplementaryCaseWorkers { get; set; }
        public bool SkipInboxForCaseWorkers { get; set; }

        public List<PartyGroupReference> SecurityGroups { get; set; }
        /// <summary>
        /// The external access setting is a plain code string here, while Matter returns it as an
        /// Enumeration object.
        /// </summary>
        public string ExternalAccessCode { get; set; }
        public string DeliveryType { get; set; }
        public string MailType { get; set; }

        /// <summary>
        /// Keywords are passed by code, whereas Matter.Keywords holds full Enumeration objects.
        /// </summary>
        public List<string> KeywordCodes { get; set; }

    }
}
