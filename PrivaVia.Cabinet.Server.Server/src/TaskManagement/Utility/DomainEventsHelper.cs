/*
 * Two static task guide helpers. One finds the task guide instance tied to an extension record
 * with a parameterised SQL query. The other publishes a permanent-delete event on the synchronous
 * bus for each self service reply process whose extension row was removed.
 */
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.F2.Messages.TaskManagement;
using PrivaVia.Product.F2.Common;
using log4net;
using Rebus.Bus;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Utility
{
    public static class DomainEventsHelper
    {
        private static ILog Logger = LogManager.GetLogger(typeof(DomainEventsHelper));

        public static long? GetTaskGuideInstanceIdFromExtensionRecordId(long extensionRecordId)
        {
            // The join keeps only the extension record with the given id, the where clause matches
            // CaseNodeId to NodeId, and top 1 limits the result to one row.
            const string sql = @"
select top 1 TaskGuideInstance.Id
from TaskGuideInstance
join ExtensionRecord on ExtensionRecord.Id = @extensionRecordId
where CaseNodeId = NodeId";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@extensionRecordId", extensionRecordId);
            var ds = dbHandler.SqlQuery(cmd);

            // No matching instance gives null; because of top 1, any other count means zero rows.
            if (ds.Tables[0].Rows.Count != 1)
                return null;

            var row = ds.Tables[0].Rows[0];

            return (long)row["Id"];
        }

        public static void DeleteReplyProcesses(IEnumerable<SelfServiceDynamicListData> selfServiceListData)
        {
            var bus = ObjectContainer.PrivaViaInstance.Resolve<IBus>();

            foreach(SelfServiceDynamicListData data in selfServiceListData)
            {
                // Entries without an InstanceKey have no reply process to delete, so they are
                // skipped without logging or publishing.
                if (data.InstanceKey != null)
                {
                    Logger.Info($"Automatically deleting self service reply process with InstanceKey={data.InstanceKey} targeted for ExtensionRow Id={data.ExtensionRowId} because the row has been deleted");
                    
                    // PermanentDelete is set because the extension row itself is gone.
                    bus.Advanced.SyncBus.Publish(new SelfServiceReplyProcessDeletedEvent()
                    {
                        ReplyKey = data.InstanceKey,
                        PermanentDelete = true
                    });
                }
            }
        }
    }
}
