/*
 * Input for creating a case, naming lookup values by code strings and parties by PartyReference,
 * unlike the resolved objects in Case.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.F2.Rest.Interface.Parties;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NewCaseArgs
    {
        public string Title { get; set; }

        /// <summary>
        /// Both a single keyword code and a list can be sent; nothing here requires either or
        /// checks them against each other.
        /// </summary>
        public string KeywordCode { get; set; }
        public List<string> KeywordCodes { get; set; }

        public string JournalPlanCode { get; set; }
        public string DeletionActionCode { get; set; }
        public string ProcessInstructionCode { get; set; }
        public string TaskGuideKey { get; set; }
        public List<PartyGroupReference> SecurityGroups { get; set; }
        public string ExternalAccessCode { get; set; }
        public PartyReference Responsible { get; set; }
        public List<PartyReference> InvolvedParties { get; set; }
        public List<PartyReference> SupplementaryCaseWorkers { get; set; }
        public string ProgressCode { get; set; }
        public string CprNumber { get; set; }
        /// <summary>
        /// Optional; left null when no deadline is given.
        /// </summary>
        public DateTime? Deadline { get; set; }
    }
}
