/*
 * Carries the editable fields of one case for an update, keyed by the CaseNodeId inherited from
 * the base class.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class UpdateCaseArgs : BaseCaseArgs
    {
        public string Title { get; set; }
        public List<KeyWord> Keywords { get; set; }
        public int? JournalPlanCode { get; set; }
        public List<int> ActionCodes { get; set; }
        public int? DisposalCode { get; set; }
        private long? _progressCode;

        public long? ProgressCode
        {
            get { return _progressCode; }
            // Zero is stored as null, so setting ProgressCode to 0 reads back null while 5 reads
            // back 5. Zero and null therefore cannot be told apart after assignment.
            set { _progressCode = value == 0 ? null : value; }
        }
        public string ExtensionData { get; set; }
        public DateTime? Deadline { get; set; }
        public string PreviousCaseNumber { get; set; }
        public string CprCvrNumber { get; set; }
        public string ExternalId { get; set; }
        public int? DocumentAccessType { get; set; }
        public List<NodeAccess> SecurityGroups { get; set; }
        /// <summary>
        /// Starts false in the constructor and acts as a separate switch alongside the
        /// SecurityGroups list.
        /// </summary>
        public bool DoUpdateSecurityGroups { get; set; }
        public List<EsdhParty> SupplementaryCaseWorkers { get; set; }
        public EsdhParty Responsible { get; set; }
        
        public List<EsdhParty> InvolvedParties { get; set; }

        public CaseBase.CaseStatus Status { get; set; }

        public UpdateCaseArgs()
        {
            DoUpdateSecurityGroups = false;
        }
    }
}
