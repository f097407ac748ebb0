/*
 * Links a simple note to a task guide item when the note carries task management parameters,
 * checking the item's lock before the link is made.
 */
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.SimpleNotes;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    internal class BeforeSimpleNoteSavedDomainEventHandler : IDomainEventHandler<BeforeSimpleNoteSavedDomainEvent>
    {
        private readonly NodeLockService lockService = new NodeLockService();

        public void Handle(BeforeSimpleNoteSavedDomainEvent e)
        {
            // Acts only on exactly four parameters whose first is TaskManagement and whose next
            // two parse as longs. For example, TaskManagement, 12, 34, tag gives instance 12, item
            // 34 and tag; any other shape is ignored.
            if (e.CustomParameters != null &&
                e.CustomParameters.Count == 4 &&
                e.CustomParameters[0] == "TaskManagement" &&
                long.TryParse(e.CustomParameters[1], out var taskGuideInstanceId) &&
                long.TryParse(e.CustomParameters[2], out var taskGuideItemId)
                )
            {
                var noteTag = e.CustomParameters[3];

                lockService.AssertNotLocked(taskGuideItemId);

                tms.RegisterTaskNote(taskGuideInstanceId, taskGuideItemId, e.SimpleNoteId, noteTag);
            }
        }

        private readonly TaskManagementService tms = new TaskManagementService();
    }
}
