/*
 * Holds the case-system registration settings of one extension as plain settable properties, with
 * two nested shapes, one for parties and one for documents.
 */
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// Where and how a submission is registered in the case system (parties, journal plan,
    /// keywords, fields and document templates).
    /// </summary>
    public class F2Information
    {
        public class PartyAndOrganization
        {
            public int PartyNumber { get; set; }
            /// <summary>
            /// This is null when no organization is given for the party.
            /// </summary>
            public int? OrganizationPartyNumber { get; set; }
        }

        public class Document
        {
            public string Title { get; set; }
            public string TemplateKey { get; set; }
        }

        public PartyAndOrganization ResponsibleParty { get; set; }
        public PartyAndOrganization ResponsibleCaseParty { get; set; }
        /// <summary>
        /// The list and dictionary properties start empty rather than null, so code can add to them
        /// or iterate them at once. The single parties, Deadline and the text settings start null,
        /// and Journalized starts false.
        /// </summary>
        public List<PartyAndOrganization> CaseWorkerParties { get; set; } = new List<PartyAndOrganization>();
        /// <summary>
        /// Nullable, so an unset deadline stays distinct from zero.
        /// </summary>
        public int? Deadline { get; set; }
        public string JournalPlan { get; set; }
        public string ActionCode { get; set; }
        public string DisposalCode { get; set; }
        public List<string> Keywords { get; set; } = new List<string>();
        public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();
        public string TaskGuideKey { get; set; }
        public string TaskGuideScript { get; set; }
        public string AccessLevel { get; set; }
        public bool Journalized { get; set; }
        public string CaseTitle { get; set; }
        public string ReceivedMatterTitle { get; set; }
        public List<Document> Documents { get; set; } = new List<Document>();
        public F2RestLogin F2RestLogin { get; set; }
        public string ProgressCode { get; set; }
    }
}
