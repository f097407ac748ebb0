/*
 * Reads queue state from the database through the RebusQueues stored procedure, with a fresh
 * DBHandler for each query. GetQueuesStatus runs the procedure once for input tables and once for
 * error tables and collects both into one list of QueueSupervisionStatus rows.
 * HaveQueuesReachedWarningLevel is a separate error-table query that only checks whether any row
 * comes back. Both read only the first result table.
 */
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.QueueSupervision;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace PrivaVia.Cabinet.Server.Server.QueueSupervision
{
    public class QueueSupervisionHandler
    {
        public bool HaveQueuesReachedWarningLevel()
        {
            // Asks for error tables with a minimum entry count of 1. Any returned row means a
            // warning; an empty result means none.
            string sql = "exec RebusQueues @tableSuffix='error', " +
                            "@minEntryCount = 1";

            DBHandler dbHandler = new DBHandler();
            SqlCommand cmd      = dbHandler.BuildCommand(sql);
            var ds              = dbHandler.SqlQuery(cmd);
            return ds.Tables[0].Rows.Count > 0;
        }

        public List<QueueSupervisionStatus> GetQueuesStatus()
        {
            var queuesStatus = new List<QueueSupervisionStatus>();

            // Input rows are added before error rows, so the returned list keeps that order.
            GetQueuesStatus("exec RebusQueues @tableSuffix='input'", queuesStatus, QueueSupervisionType.Queued);
            GetQueuesStatus("exec RebusQueues @tableSuffix='error'", queuesStatus, QueueSupervisionType.Error);

            return queuesStatus;
        }

        /// <summary>
        /// Appends to the caller's list instead of returning a new one, which lets both queries
        /// fill the same list.
        /// </summary>
        public void GetQueuesStatus(string sql, List<QueueSupervisionStatus> queues, QueueSupervisionType type)
        {
            DBHandler dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            var ds = dbHandler.SqlQuery(cmd);

            foreach (System.Data.DataRow row in ds.Tables[0].Rows)
            {
                string title = (string)row["queueName"];
                string description = (string)row["queueDescription"];
                // Each row must supply queueName and queueDescription as strings and entryCount as
                // an int, or the casts throw.
                int count = (int)row["entryCount"];
                // Times are read as DateTimeOffset and reduced to their clock time, dropping the
                // offset. A null value stays null through the ?. operator.
                DateTime? firstOccurence = ((DateTimeOffset?)Database.Utility.ReadDataRowValue(row, "minTime"))?.DateTime;
                DateTime? latestOccurence = ((DateTimeOffset?)Database.Utility.ReadDataRowValue(row, "maxTime"))?.DateTime;
                queues.Add(new QueueSupervisionStatus(title, description, count, type, firstOccurence, latestOccurence));
            }
        }

    }
}
