/*
 * Records which user docs follow the PDF status of a node, in the PdfStatusSubscription table
 * keyed by nodeId and userDocId. Each instance builds its own DBHandler, and every method runs one
 * SQL statement through it. Subscribing skips existing pairs, and removal targets listed user docs
 * or rows older than a given age.
 */
using PrivaVia.StringUtility;
using System.Collections.Generic;
using PrivaVia.Database;
using System.Data;
using System;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.F2.PDF
{
    public class F2PdfStatusSubscriptionHandler
    {
        private DBHandler _db;

        public F2PdfStatusSubscriptionHandler()
        {
            _db = new DBHandler();
        }

        /// <summary>
        /// Returns the user doc IDs subscribed to the given node
        /// </summary>
        public List<int> GetSubscribedUserDocIds(long nodeId)
        {
            var sql = @"select userDocId from PdfStatusSubscription where nodeId = @param1";
            var result = _db.SqlQuery(sql, nodeId);

            return result.Tables[0].AsEnumerable().Select(row => row.Field<int>("userDocId")).ToList();
        }


        public void SubscribeUser(long nodeId, int userDocId)
        {
            // The existence check means repeat calls for the same node and user doc add no second
            // row.
            var sql = @"
if not exists (select 1 from PdfStatusSubscription where nodeId = @nodeId and userDocId = @userDocId)
begin
  insert into PdfStatusSubscription (nodeId, userDocId) values (@nodeId, @userdocId)
end
";
            var cmd = _db.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@nodeId", nodeId);
            cmd.Parameters.AddWithValue("@userDocId", userDocId);
            _db.ExecuteNonQuery(cmd);
        }


        public void UnsubscribeUsers(long nodeId, List<int> userDocIds)
        {
            // Null or empty lists return early, so no delete runs with an empty in-list.
            if (userDocIds == null || userDocIds.Count == 0)
                return;

            var joinedString = PrivaVia.StringUtility.Utility.SmartJoinList(null, null, ", ", userDocIds);

            var sql = $"delete from PdfStatusSubscription where nodeId = @param1 and userDocId in ({joinedString})";
            _db.ExecuteNonQuery(sql, nodeId);
        }


        public void UnsubscribeUser(int nodeId, int userDocId)
        {
            // The int node ID widens to long to reuse the list path.
            UnsubscribeUsers(nodeId, new List<int>() { userDocId });
        }

        public void PurgeSubscriptions(TimeSpan maxAge)
        {
            // Example: a maxAge of 30 days deletes rows subscribed before local time 30 days ago.
            var oldest = DateTime.Now - maxAge;
            _db.ExecuteNonQuery($"delete from PdfStatusSubscription where dateSubscribed < @param1", oldest);
        }

    }
}
