/*
 * Builds a progress-code change log entry from a case and hands it to the log handler. The handler
 * closes the case's previous entry before it stores the new one.
 */
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using PrivaVia.Product.F2.Common;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.ProgressCodeEventLog {
    public class ProgressCodeEventLogService {
        private readonly ProgressCodeEventLogHandler handler;

        public ProgressCodeEventLogService() {
            this.handler = new ProgressCodeEventLogHandler();
        }

        public void LogCaseProgressCodeChanged(F2Case f2case)
        {

            Product.F2.Common.ProgressCodes.ProgressCode progressCode = null;
            // Cases without a progress code skip the lookup. Value then stays null and ValueString
            // becomes the empty string.
            if (f2case.ProgressCodeId.HasValue)
            {
                // The default constructor resolves the current user from the container, so that
                // user must be available here.
                var progressCodeHandler = new ProgressCodeHandler();
                progressCode = progressCodeHandler.GetById(f2case.ProgressCodeId.Value, false);
            }

            var logEntry = new ProgressCodeEventLogEntry() {
                F2CaseNodeId = f2case.NodeId,
                F2CaseNumber = f2case.F2CaseNumber,
                F2CaseTitle = f2case.Title,
                Value = f2case.ProgressCodeId,
                ValueString = progressCode?.Code ?? ""
            };

            this.handler.LogCaseProgressCodeChanged(logEntry);
        }
    }
}
