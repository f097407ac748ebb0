using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Args for updating/creating a journal plan. Used in management window.
    /// Default ClassificationStatus "Ikke klassificeret" is applicable = false
    /// </summary>
    public class CreateOrUpdateJournalPlanArgs : IUserConfirmationArgs
    {
        /// <summary>
        /// This might turn out to be obsolete, so dont count on using it as long as we dont have specified exactly how to use it
        /// </summary>
        public int? ParentId { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// External id is used by external systems to referer to these systems; this needs to entirely be free for external systems to decide.
        /// </summary>
        public string ExternalId { get; set; }

        /// <summary>
        /// Nullable, so null means no code was given.
        /// </summary>
        public int? journalPlanCode { get; set; }

        /// <summary>
        /// May be null. The ids here are long, while the other ids in this class are int.
        /// </summary>
        public List<long> ActionCodeEnumTypeItemId { get; set; }

        public int? AccessGroupId { get; set; }

        public string HelpText { get; set; }
        public string Abbreviation { get; set; }

        /// <summary>
        /// Doc holding the authority limitation policy for the plan
        /// </summary>
        public int? AuthorityLimitationDocId { get; set; }
        /// <summary>
        /// Comes from IUserConfirmationArgs and stays false unless the client sets it.
        /// </summary>
        public bool Confirmed { get; set; }
    }
}
