using System;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.EventLog
{
    /// <summary>
    /// Represents an event in a persitent log.
    /// Note that many event types are defined in F2.Common.EventLog.EventLogDTO.EventLogTypes - for consistency they should all have a prefix EventLog_
    /// </summary>
    [Serializable, Relation("EventLogBase")]
    public class EventLogBase : GenericBase
    {
        /// <summary>
        /// Unique integer primary id for the event.
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long EventLogId { get; set; }

        /// <summary>
        /// Unique GUID transaction id for the event.
        /// Can be nullable for some legacy reasons.
        /// 
        /// Transactions are backed in PrivaVia WCF, and this transactionId is returned in F2ExceptionFault.
        /// This means that a client can look up a potential failure in the log (if the failure is caused by DB)
        /// </summary>
        public Guid? TransactionId { get; set; }

        /// <summary>
        /// Machine readable description of the event type
        /// </summary>
        public EventLogDTO.EventLogTypes EventLogType { get; set; }

        /// <summary>
        /// Filled with the enum member name by the constructor below. The parameterless constructor
        /// leaves it null, so callers using that one must set it themselves.
        /// </summary>
        public string EventLogTypeName { get; set; }

        /// <summary>
        /// Server timestamp for the event
        /// </summary>
        public DateTime EventTime { get; set; }

        /// <summary>
        /// User id of the currently logged in staff at tiem of event
        /// </summary>
        public int Staffid { get; set; }

        /// <summary>
        /// Staff id of user who logged in originially (if current user is impersonating)
        /// </summary>
        public int? LogOnUserStaffId { get; set; }

        /// <summary>
        /// Human readable description of the event, mainly useful when need to inspect a log and locate exceptions
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Leaves every field at its default, including a null EventLogTypeName and a null
        /// TransactionId.
        /// </summary>
        public EventLogBase() { }

        /// <summary>
        /// EventTime, Staffid and LogOnUserStaffId are not set here and stay at their defaults
        /// until the caller fills them.
        /// </summary>
        public EventLogBase(Guid? transactionId, EventLogDTO.EventLogTypes eventLogType, String description)
        {
            this.TransactionId = transactionId;
            this.EventLogType = eventLogType;
            this.EventLogTypeName = eventLogType.ToString();
            this.Description = description;
        }
    }
}
