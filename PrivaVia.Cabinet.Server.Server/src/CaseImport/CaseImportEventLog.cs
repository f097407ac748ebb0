/*
 * Event log record for an imported case, holding the case number from the export, the number and
 * title given on import, and the created case node; its own columns live in the CaseImportEventLog
 * relation, linked to the base record through EventLogId.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.CaseImport
{
    [Serializable]
    [Relation("CaseImportEventLog", BaseTypeRelationColumn = "EventLogId")]
    public class CaseImportEventLog : EventLogBase
    {
        public string OriginalCaseNumber { get; set; }
        public string ImportedCaseNumber { get; set; }
        public string ImportedCaseTitle { get; set; }
        public long? CaseNodeId { get; set; }

        public CaseImportEventLog()
        {
        }

        /// <summary>
        /// Passes the CaseImported type to the base, with the other two base arguments null.
        /// </summary>
        public CaseImportEventLog(
            string originalCaseNumber, 
            string importedCaseNumber, 
            string importedCaseTitle, 
            long caseNodeId)
            : base(null, EventLogDTO.EventLogTypes.CaseImported, null)
        {
            OriginalCaseNumber = originalCaseNumber;
            ImportedCaseNumber = importedCaseNumber;
            ImportedCaseTitle = importedCaseTitle;
            CaseNodeId = caseNodeId;
        }
    }
}
