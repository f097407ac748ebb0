using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using System.Data.SqlClient;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// An event log class that inherits from EventLogBase that also has Identity Reference properties
    /// </summary>
    [Relation("IdentityReferencesEventLog", BaseTypeRelationColumn = "EventLogId")]
    public class IdentityReferencesEventLog : EventLogBase
    {
        /// <summary>
        /// Identity reference Id
        /// </summary>
        public int? IdentityReferenceId { get; set; }
        /// <summary>
        /// Identity reference reference prior to the event
        /// </summary>
        public string OldReference { get; set; }
        /// <summary>
        /// Current identity reference reference
        /// </summary>
        public string CurrentReference { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public IdentityReferencesEventLog() : base() { }

        /// <summary>
        /// Constructor initializing members
        /// </summary>
        /// <param name="identityReferenceId">Identity Reference Id</param>
        /// <param name="logType">Event log type</param>
        /// <param name="oldRef">Reference prior to event</param>
        /// <param name="currentRef">Current reference</param>
        public IdentityReferencesEventLog(int? identityReferenceId, EventLogDTO.EventLogTypes logType, string oldRef, string currentRef)
            : base(null, logType, null)
        {
            // The id is nullable because the handler clears it when the reference is removed; the
            // old and current reference strings stay as the record of the change.
            IdentityReferenceId = identityReferenceId;
            OldReference = oldRef;
            CurrentReference = currentRef;
        }
    }
}
