using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;
using System;

namespace PrivaVia.Product.F2.Common.Party
{
    #region PartyEventLog

    /// <summary>
    /// Event log entry for party related events
    /// </summary>
    [Serializable]
    [Relation("PartyEventLog", BaseTypeRelationColumn = "EventLogId")]
    public class PartyEventLog : EventLogBase
    {
        #region Properties

        /// <summary>
        /// The DocId of the affected Party-document
        /// </summary>
        public int DocId { get; set; }

        /// <summary>
        /// The CPR or CVRNumber which the event was about.
        /// </summary>
        public string CPR_CVR_Number { get; set; }

        #endregion Properties

        /// <summary>
        /// Parameterless constructor used when the entry is created without arguments, for example
        /// when it is deserialized or loaded.
        /// </summary>
        public PartyEventLog() { }

        /// <summary>
        /// Stores the affected party document and the CPR or CVR number the event was about, next
        /// to the base event data.
        /// </summary>
        public PartyEventLog(Guid? transactionId, EventLogDTO.EventLogTypes eventLogType, string description, int docId, string cpr_cvr_number)
            : base(transactionId, eventLogType, description)
        {
            DocId = docId;
            CPR_CVR_Number = cpr_cvr_number;
        }
    }

    #endregion PartyEventLog
}
