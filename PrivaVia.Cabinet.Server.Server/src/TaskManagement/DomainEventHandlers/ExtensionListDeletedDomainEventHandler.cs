/*
 * Reacts to the deletion of an extension list. It finds the task guide instance tied to the list's
 * extension record, collects the ids of the list's rows, loads that instance's dynamic list data
 * for those rows, and passes only the self-service entries to the helper that deletes their reply
 * processes. An event whose record has no task guide is logged and ignored.
 */
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.Extensions.DomainEvents;
using PrivaVia.Product.F2.Common.Extensions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.DomainEventHandlers
{
    public class ExtensionListDeletedDomainEventHandler : IDomainEventHandler<ExtensionListDeletedDomainEvent>
    {
        private static log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ExtensionListDeletedDomainEventHandler));

        private TaskDynamicListDataHandler TaskDynamicListDataHandler { get; set; }

        public void Handle(ExtensionListDeletedDomainEvent e)
        {
            if (e == null) return;

            var taskGuideInstanceId = DomainEventsHelper.GetTaskGuideInstanceIdFromExtensionRecordId(e.ExtensionRecordId);
            if (!taskGuideInstanceId.HasValue)
            {
                Logger.Info($"Could not find task guide information for deleted extension list for ExtensionRecord with Id={e.ExtensionRecordId} and list name={e.ListName}");
                return;
            }

            var repository = new ExtensionRecordService();
            var extensionList = repository.GetList(e.ExtensionRecordId, e.ListName, false);

            // A missing list or row collection gives an empty id sequence instead of null, so the
            // lookup below still runs.
            var extensionRowIds = extensionList?.Rows?.Select(r => r.Id) ?? Enumerable.Empty<System.Guid>();

            TaskDynamicListDataHandler = new TaskDynamicListDataHandler();
            var dynamicListData = TaskDynamicListDataHandler.Get(taskGuideInstanceId.Value, extensionRowIds);

            DomainEventsHelper.DeleteReplyProcesses(
                dynamicListData
                    .Where(d => d is SelfServiceDynamicListData)
                    .Cast<SelfServiceDynamicListData>());
        }
    }
}
