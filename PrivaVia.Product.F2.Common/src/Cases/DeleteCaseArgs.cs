/*
 * Holds the request and result shapes for deleting a case. The dry run returns per-dossier results
 * and a previous reason. The real delete can also generate a report and populate merge data.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class DeleteCaseDryRunArgs
    {
        public long CaseNodeId { get; set; }
    }
    public class DeleteCaseDryRunDTO
    {
        public string PreviousReason { get; set; }
        /// <summary>
        /// Both result types start their lists empty, so callers can add or iterate without null
        /// checks.
        /// </summary>
        public List<DeleteCaseDossierDTO> DossierResults { get; set; } = new List<DeleteCaseDossierDTO>();
    }

    public class DeleteCaseArgs
    {
        public long CaseNodeId { get; set; }
        public bool GenerateReportForDeletedItems { get; set; }
        public string DeleteReason { get; set; }
        public long? ReportNodeId { get; set; }
        public bool PopulateMergeData { get; set; }
    }

    public class DeleteCaseDTO
    {
        public bool CaseDeleted { get; set; }
        public string DeleteException { get; set; }
        public bool ReportFailed { get; set; }
        public string ReportException { get; set; }
        public long? ReportNodeId { get; set; }
        public List<DeleteCaseDossierDTO> DossierResults { get; set; } = new List<DeleteCaseDossierDTO>();
        public List<string> ExtractMergeDataErrors { get; set; } = new List<string>();
        public EsdhUserInfo ActingUser { get; set; }
    }
}
