/*
 * Defines the event-log record for a case's progress-code change. It carries the case identity,
 * the new code id and its text, and the time the case spent in that status.
 */
namespace PrivaVia.Cabinet.Server.Server.ProgressCodeEventLog
{
    using PrivaVia.Database.Generic;
    using PrivaVia.Product.F2.Common.EventLog;

    /// <summary>
    /// The attribute names CaseProgressCodeChangeEventLog as the relation, with EventLogId as the
    /// column that links it to the base event-log record.
    /// </summary>
    [Relation("CaseProgressCodeChangeEventLog", BaseTypeRelationColumn = "EventLogId")]
    class ProgressCodeEventLogEntry : EventLogBase
    {
        public long F2CaseNodeId { get; set; }
        public string F2CaseNumber { get; set; }
        public string F2CaseTitle { get; set; }
        public long? Value { get; set; }
        public string ValueString { get; set; }
        /// <summary>
        /// Stays null when the entry is created, and is filled in when the next change for the same
        /// case is logged.
        /// </summary>
        public long? StatusDuration { get; set; }

        public ProgressCodeEventLogEntry()
            : base(null, EventLogDTO.EventLogTypes.ProgressCodeChanged, "ProgressCodeChanged")
        {

        }
    }
}
