/*
 * Abstract base for persisted requisition event log entries, mapped to the RequisitionEventLog
 * relation, which subclasses extend through their own relations. Each entry can render itself as
 * an HTML table row for merge data and can convert itself to a DTO. Subclasses supply the status
 * label through MergeStatus, any extra cells through GetAuxiliaryRows, and the DTO type through
 * ToDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.HtmlAgilityPack;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    [Relation("RequisitionEventLog")]
    public abstract class RequisitionEventLog {
        /// <summary>
        /// Shared localizer delegate, set once in the static constructor; subclasses call _("...")
        /// to localize their status labels.
        /// </summary>
        protected static LocalizeFormatDelegate _;

        static RequisitionEventLog() {
            _ = FileLocalizer.Default.Localize;
        }

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long RequisitionId { get; set; }

        public int ActingUserDocId { get; set; }

        public int? MembershipId { get; set; }

        public int? ActingUserLogOnUserStaffId { get; set; }
        public string ActingUserDisplayTitle { get; set; }

        [Mapping(Field.ObjectRelation)]
        public string ActingUserName => ActingUserDisplayTitle.Split('(').First();

        public DateTime EventTime { get; set; }

        public RequisitionEventLog() {
            // A new entry is stamped with the local time at construction.
            EventTime = DateTime.Now;
        }

        public string ToMergeDataRow(bool skipStatus) =>
            ToMergeDataRowHelper(skipStatus).StringJoin(string.Empty).WrapIn("tr", "regularTable-TableRow");

        /// <summary>
        /// Cells come in this order: date, status, user name, then auxiliary cells. When skipStatus
        /// is set, the raw empty string adds no td, so that row has one cell fewer.
        /// </summary>
        private IEnumerable<string> ToMergeDataRowHelper(bool skipStatus) {
            yield return EventTime.ToDefaultDate().ToTableValueColumn();
            yield return skipStatus ? string.Empty : MergeStatus.ToTableValueColumn();
            yield return ActingUserName.ToTableValueColumn();

            foreach (var row in GetAuxiliaryRows()) yield return row;
        }

        [Mapping(Field.ObjectRelation)]
        protected abstract string MergeStatus { get; }

        /// <summary>
        /// The default adds a single empty cell, which keeps rows for subclasses without extra data
        /// the same width.
        /// </summary>
        protected virtual IEnumerable<string> GetAuxiliaryRows() {
            yield return string.Empty.ToTableValueColumn();
        }

        public abstract RequisitionLogMessageBaseDTO ToDTO();

        /// <summary>
        /// Fills only the fields common to all entries; subclasses create their specific DTO and
        /// then call this.
        /// </summary>
        public void PopulateDTO(RequisitionLogMessageBaseDTO eventLog) {
            eventLog.Username = ActingUserDisplayTitle;
            eventLog.SubmissionDate = EventTime;
        }
    }

    public static class RequisitionEventLogExtensions {
        public static string ToTableValueColumn(this string value) => value.WrapIn("td", "td");
    }
}
