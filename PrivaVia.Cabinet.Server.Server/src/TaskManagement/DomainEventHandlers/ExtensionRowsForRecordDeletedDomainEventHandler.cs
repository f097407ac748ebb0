/*
 * Handles the deletion of all rows of an extension record. After resolving the task guide instance
 * from the record id, it reads the ids of the record's rows from the ExtensionRow table with raw
 * SQL. It then loads the instance's dynamic list data for those ids and deletes the reply
 * processes of the self-service entries.
 */
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Extensions.DomainEvents;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.DomainEventHandlers
{
    public class ExtensionRowsForRecordDeletedDomainEventHandler : IDomainEventHandler<ExtensionRowsForRecordDeletedDomainEvent>
    {
        private static log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ExtensionRowsForRecordDeletedDomainEventHandler));

        private TaskDynamicListDataHandler TaskDynamicListDataHandler { get; set; }

        public void Handle(ExtensionRowsForRecordDeletedDomainEvent e)
        {
            if (e == null) return;

            var taskGuideInstanceId = DomainEventsHelper.GetTaskGuideInstanceIdFromExtensionRecordId(e.ExtensionRecordId);
            if (!taskGuideInstanceId.HasValue)
            {
                Logger.Info($"Could not find task guide information for deleted ExtensionRecord with Id={e.ExtensionRecordId}");
                return;
            }

            var handler = new GenericHandler<ExtensionRowsForRecordDeletedDomainEventHandler.GuidWrapper>();

            // The column is aliased as Guid so that each result row maps onto GuidWrapper.Guid,
            // and the record id is bound as a parameter rather than concatenated into the text.
            string sql = @"
SELECT Id as Guid FROM ExtensionRow
WHERE Record_Id = @extensionRecordId";
            var ids = handler
                .ReadFromRawSql(sql, new { extensionRecordId = e.ExtensionRecordId })
                .Select(w => w.Guid);

            TaskDynamicListDataHandler = new TaskDynamicListDataHandler();
            var dynamicListData = TaskDynamicListDataHandler.Get(taskGuideInstanceId.Value, ids);

            DomainEventsHelper.DeleteReplyProcesses(
                dynamicListData
                    .Where(d => d is SelfServiceDynamicListData)
                    .Cast<SelfServiceDynamicListData>());
        }

        /// <summary>
        /// Result shape for the raw query above, with one row id per result.
        /// </summary>
        public class GuidWrapper
        {
            public System.Guid Guid { get; set; }
        }
    }
}
