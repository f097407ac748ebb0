/*
 * Event log row for a sent dossier, stored in the DossierSentEventLog table and joined to its base
 * event log row through EventLogId.
 */
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.Dossier.EventLog
{
    /// <summary>
    /// Event log entry written when a dossier is sent.
    /// </summary>
    [Database.Generic.Relation("DossierSentEventLog", BaseTypeRelationColumn = "EventLogId")]
    public class DossierSentEventLog : EventLogBase
    {
        public long DossierNodeId { get; set; }

        public DossierSentEventLog()
        {
        }

        /// <summary>
        /// Sets the DossierSent type and keys the entry to the dossier's node id; the other two
        /// base arguments stay null.
        /// </summary>
        public DossierSentEventLog(long dossierNodeId) : base(null, EventLogDTO.EventLogTypes.DossierSent, null)
        {
            DossierNodeId = dossierNodeId;
        }
    }
}
