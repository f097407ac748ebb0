using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Product.F2.Common.Party
{
    /// <summary>
    /// EventLog type. Used for logging party related events in the CMessage database
    /// </summary>
    [Serializable]
    [Relation("PartySearchEventLog", BaseTypeRelationColumn = "EventLogId")]
    public class PartySearchEventLog : EventLogBase
    {
        /// <summary>
        /// The DocId of the parent organization, if this search was sub tree search. Otherwise NULL.
        /// </summary>
        public int? SubTreeReferenceOrgId { get; set; }

        public PartySearchEventLog() { }
        /// <summary>
        /// The description is taken from the search arguments, and the sub tree org id is null for
        /// a search that is not a sub tree search.
        /// </summary>
        public PartySearchEventLog(Guid? transactionId, EsdhPartySearchArguments searchArgs)
            : base(transactionId, EventLogDTO.EventLogTypes.PartySearch, searchArgs.SearchDescription(false))
        {
            SubTreeReferenceOrgId = searchArgs.SubTreeReferenceOrgId;
        }
    }
}
