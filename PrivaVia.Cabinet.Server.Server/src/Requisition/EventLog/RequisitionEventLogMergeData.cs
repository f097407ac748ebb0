/*
 * Precomputes merge text from a requisition's event log. It builds all entries as HTML rows with
 * status, the execution-comment entries as rows without status, and the comment rows of those same
 * entries. Each of the three is joined with newlines.
 */
using PrivaVia.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    public class RequisitionEventLogMergeData {
        public IEnumerable<RequisitionEventLog> EventLogs { get; }
        public string AllLogMessages { get; }
        public string SaveExecutionCommentLogMessages { get; }
        public string SaveExecutionComments { get; }

        public RequisitionEventLogMergeData(IEnumerable<RequisitionEventLog> eventLogs) {
            // ToArray materializes the input once, so the three passes below don't enumerate a
            // lazy source, such as a query, three times.
            EventLogs = eventLogs.ToArray();

            AllLogMessages = GetAllLogMessages(EventLogs);
            SaveExecutionCommentLogMessages = GetSaveExecutionCommentLogMessages(EventLogs);
            SaveExecutionComments = GetSaveExecutionComments(EventLogs);
        }

        private static string GetAllLogMessages(IEnumerable<RequisitionEventLog> eventLogs) =>
            eventLogs.Select(log => log.ToMergeDataRow(false)).StringJoin(Environment.NewLine);

        private static string GetSaveExecutionCommentLogMessages(IEnumerable<RequisitionEventLog> eventLogs) =>
            eventLogs.OfType<RequisitionSaveExecutionCommentEventLog>()
                .Select(log => log.ToMergeDataRow(true))
                .StringJoin(Environment.NewLine);

        private static string GetSaveExecutionComments(IEnumerable<RequisitionEventLog> eventLogs) =>
            eventLogs.OfType<RequisitionSaveExecutionCommentEventLog>()
                .Select(log => log.GetCommentRow())
                .StringJoin(Environment.NewLine);
    }
}
