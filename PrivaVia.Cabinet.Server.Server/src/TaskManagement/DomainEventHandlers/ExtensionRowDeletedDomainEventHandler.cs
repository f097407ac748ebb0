/*
 * Handles the deletion of one extension row. It resolves the task guide instance from the row's
 * record, loads that instance's dynamic list data for the single row id, and deletes the reply
 * processes of the self-service entries among them.
 */
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Extensions.DomainEvents;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.DomainEventHandlers
{
    public class ExtensionRowDeletedDomainEventHandler : IDomainEventHandler<ExtensionRowDeletedDomainEvent>
    {
        private static log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ExtensionRowDeletedDomainEventHandler));

        private TaskDynamicListDataHandler TaskDynamicListDataHandler { get; set; }

        public void Handle(ExtensionRowDeletedDomainEvent e)
        {
            // An event without a row carries neither a record id nor a row id, so it is dropped
            // without logging.
            if (e?.Row == null) return;

            var taskGuideInstanceId = DomainEventsHelper.GetTaskGuideInstanceIdFromExtensionRecordId(e.Row.Record_Id);
            if (!taskGuideInstanceId.HasValue)
            {
                Logger.Info($"Could not find task guide information for deleted ExtensionRecord with Id={e.Row.Record_Id}");
                return;
            }

            var extensionRowId = e.Row.Id;

            TaskDynamicListDataHandler = new TaskDynamicListDataHandler();
            var dynamicListData = TaskDynamicListDataHandler.Get(taskGuideInstanceId.Value, extensionRowId);

            // Dynamic list data of other types is left untouched.
            DomainEventsHelper.DeleteReplyProcesses(
                dynamicListData
                    .Where(d => d is SelfServiceDynamicListData)
                    .Cast<SelfServiceDynamicListData>());
        }
    }
}
