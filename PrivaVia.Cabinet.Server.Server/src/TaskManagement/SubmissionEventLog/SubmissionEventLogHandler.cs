using PrivaVia.Database.Generic;

using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.SubmissionEventLog
{
    /// <summary>
    /// Reads and writes SubmissionEventLog rows through a GenericHandler that is bound to this
    /// handler instance.
    /// </summary>
    public class SubmissionEventLogHandler : EventLogBaseHandler
    {
        private GenericHandler<SubmissionEventLog> handler;

        public SubmissionEventLogHandler()
        {
            // The generic handler receives this instance, so it works through this handler's
            // database context.
            handler = new GenericHandler<SubmissionEventLog>(this);
        }

        /// <summary>
        /// Creates a log entry based in the input
        /// </summary>
        /// <param name="transactionId">TransactionId.</param>
        /// <param name="nodeId">Node id.</param>
        /// <param name="ipAddress">The ipAdress of the user.</param>
        /// <param name="userAgent">The user agent string for the request.</param>
        /// <param name="identity">The identity of submission user (if any)</param>        
        public long CreateLogEntry(Guid? transactionId, long nodeId, string ipAddress, string userAgent, string identity, string submissionKey, string urlReferrer)
        {
            SubmissionEventLog logEntry = new SubmissionEventLog(transactionId, nodeId, ipAddress, userAgent, identity, submissionKey, urlReferrer);

            // The cast unboxes the id returned by Create. It only succeeds when that object is a
            // boxed long.
            return (long)handler.Create(logEntry);
        }

        /// <summary>
        /// Gets a log entry.
        /// </summary>
        /// <returns>
        /// The log entry.
        /// </returns>
        /// <param name='eventLogId'>
        /// Event log Id.
        /// </param>
        public SubmissionEventLog GetLogEntry(long eventLogId)
        {
            // The id is passed as a bound parameter, not put into the filter text. When no row
            // matches, the method returns null rather than throwing.
            List<SubmissionEventLog> data = handler.Read("EventLogId = @param1", new object[] { eventLogId });
            if (data.Count > 0)
                return data[0];

            return null;
        }


        /// <summary>
        /// Gets log entries for Node with specified Id
        /// </summary>
        /// <returns>List of log entries for node with specified ids.</returns>
        /// <param name='nodeId'>Node ID.</param>
        public List<SubmissionEventLog> GetLogEntriesForNodeId(long nodeId)
        {
            // Returns an empty list when the node has no submissions.
            return handler.Read("NodeId = @param1", new object[] { nodeId });
        }
    }
}
