using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EventLog;
using log4net;
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Case
{
    /// <summary>
    /// Represents an eventlog entry for deleted items in a case
    /// </summary>
    [Relation("CaseDeletedEventLog", BaseTypeRelationColumn = "EventLogId")]
    public class CaseDeletedEventLog : EventLogBase
    {
        /// <summary>
        /// External id of the deleted item, same as externalId from the node table
        /// </summary>
        public string ExternalId { get; set; }

        /// <summary>
        /// NodeId for the case the deleted item originated from
        /// </summary>
        public long CaseNodeId { get; set; }

        /// <summary>
        /// NodeId of the deleted item
        /// </summary>
        public long DeletedNodeId { get; set; }

        /// <summary>
        /// Type of the deleted item
        /// </summary>
        public NodeTypes DeletedItemType { get; set; }

        /// <summary>
        /// Timestamp of when this item was restored. Null indicates it has not been restored
        /// </summary>
        public DateTime? Restored { get; set; }

        /// <summary>
        /// Add reference to the operation
        /// </summary>
        public long CaseDeletedOperationId { get; set; }

        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public CaseDeletedEventLog()
            : base()
        { }

        /// <summary>
        /// Constructor, new instance with the given parameters
        /// </summary>
        public CaseDeletedEventLog(string externalId, long caseNodeId, long deletedNodeId, NodeTypes deletedItemType, string description, long caseDeletedOperationId)
                : base(null, EventLogDTO.EventLogTypes.CaseDeleted, description)
        {
            // Restored is left null, so a new entry counts as not restored and is returned by
            // GetAllLogsForCase by default.
            ExternalId = externalId;
            CaseNodeId = caseNodeId;
            DeletedNodeId = deletedNodeId;
            DeletedItemType = deletedItemType;
            CaseDeletedOperationId = caseDeletedOperationId;
        }
    }

    /// <summary>
    /// Provides CRUD functions for CaseDeletedEventLog
    /// </summary>
    public class CaseDeletedEventLogHandler : EventLogBaseHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CaseDeletedEventLogHandler));

        private GenericHandler<CaseDeletedEventLog> Handler;

        /// <summary>
        /// Creates instance of the handler
        /// </summary>
        public CaseDeletedEventLogHandler()
        {
            Handler = new GenericHandler<CaseDeletedEventLog>(this);
        }

        /// <summary>
        /// Creates a new CaseDeletedEventLog
        /// </summary>
        public void CreateLogEntry(CaseDeletedEventLog logEntry)
        {
            Handler.Create(logEntry);
        }

        /// <summary>
        /// Read all logs for a given case
        /// </summary>
        /// <param name="includeRestored">If true all logs will be returned, including the ones that have been restored. Else only unrestored log entries will be returned.</param>
        public List<CaseDeletedEventLog> GetAllLogsForCase(long caseNodeId, bool includeRestored = false)
        {
            var whereClause = "caseNodeId = @param1";

            // Without this filter, entries that have already been restored are returned as well.
            if (!includeRestored)
                whereClause += " AND restored is null";

            // The case node id is bound to @param1 and is not concatenated into the SQL.
            return Handler.Read(whereClause, caseNodeId);
        }

        /// <summary>
        /// Deletes all logs for a given case
        /// </summary>
        public void DeleteAllLogs(long caseNodeId)
        {
            // Removes restored and unrestored entries alike for the case.
            Handler.Delete("caseNodeId = @param1", caseNodeId);
        }
    }
}
