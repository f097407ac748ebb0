/*
 * Carries the fields for creating a case: title, responsible party, classification codes, parties,
 * access settings, deadline and external identifiers.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class CreateCaseArgs
    {
        public string Title { get; set; }
        public EsdhParty Responsible { get; set; }
        public List<KeyWord> Keywords { get; set; }
        public int? JournalPlanCode { get; set; }
        public List<int> ActionCodes { get; set; }
        public int? DisposalCode { get; set; }
        /// <summary>
        /// ProgressCode is a nullable long, while the journal plan and disposal codes are nullable
        /// ints.
        /// </summary>
        public long? ProgressCode { get; set; }
        public string TaskGuideKey { get; set; }
        public string ExtensionData { get; set; }
        public List<int> AccessRestrictionDocIds { get; set; }
        public int? DocumentAccessType { get; set; }
        public List<EsdhParty> SupplementaryParties { get; set; }
        public DateTime? Deadline { get; set; } 
        public List<EsdhParty> CaseParties { get; set; }
        public bool CheckForPrivilege { get; set; }
        public bool SkipDuplicateTitleCheck { get; set; }
        public string CprCvrNumber { get; set; }
        public string ExternalId { get; set; }
        public string PreviousCaseNumber { get; set; }
        
        /// <summary>
        /// These defaults differ from CopyCaseArgs: privilege checking is on, and the duplicate
        /// title check is skipped unless a caller sets SkipDuplicateTitleCheck back to false.
        /// </summary>
        public CreateCaseArgs()
        {
            CheckForPrivilege = true;
            SkipDuplicateTitleCheck = true;
        }
    }
}
