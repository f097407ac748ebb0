/*
 * Writes case-import entries to the event log: CreateLogEntry builds a CaseImportEventLog from the
 * import details and hands it to a generic handler for that type to create.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.CaseImport
{

    public class CaseImportEventLogHandler : EventLogBaseHandler
    {
        private GenericHandler<CaseImportEventLog> handler;

        public CaseImportEventLogHandler()
        {
            // The generic handler is bound to this instance and given null for its logging
            // provider and its database handler.
            handler = new GenericHandler<CaseImportEventLog>(this, (LoggingProviderBase)null, (DBHandler)null);
        }

        public void CreateLogEntry(
            string originalCaseNumber,
            string importedCaseNumber,
            string importedCaseTitle,
            long caseNodeId)
        {
            handler.Create(
                new CaseImportEventLog(originalCaseNumber, importedCaseNumber, importedCaseTitle, caseNodeId));
        }
    }
}
