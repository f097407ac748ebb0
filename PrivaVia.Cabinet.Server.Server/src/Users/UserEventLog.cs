/*
 * Event log entry for a user event, stored in UserEventLog and linked to the base event log row
 * through EventLogId.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.Users
{
    [Relation("UserEventLog", BaseTypeRelationColumn = "EventLogId")]
    internal class UserEventLog : EventLogBase
    {
        public int UserStaffId { get; set; }

        public UserEventLog()
        {
        }
        
        /// <summary>
        /// Passes null for the first and third base arguments and keeps the staff id the event
        /// concerns.
        /// </summary>
        public UserEventLog(EventLogDTO.EventLogTypes logType, int staffId) : base(null, logType, null)
        {
            UserStaffId = staffId;
        }
    }
}
