/*
 * Stores and queries the action log of a task guide instance, kept in the
 * TaskGuideTaskActionLogEntry relation through a generic handler. An entry joins a group by
 * holding the group entry's Id in ParentId. Groups carry no stored flag, so every read method
 * recomputes IsGroup by scanning the loaded list for ParentId values. PopulateDTO then picks a
 * group, group-item or plain DTO from those two fields. Unseen alerts are cleared either for one
 * entry and its direct children or for a whole instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using CuttingEdge.Conditions;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideTaskActionLogEntry")]
    public class TaskActionLogEntry
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long TaskGuideInstance_Id { get; protected set; }
        public string ItemKey { get; protected set; }
        public DateTime TimeStamp { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public int Staff_Id { get; set; }
        public string ActionTitle { get; set; }
        public Guid? ExtensionRowId { get; protected set; }
        public bool ShowRowNumber { get; protected set; }
        public TaskGuideLogType ActionType { get; protected set; }
        public bool UnseenAlert { get; set; }
        public long? ParentId { get; set; }


        /// <summary>
        /// Filled by the mapping's subquery on the User table, keyed by Staff_Id; the constructors
        /// leave it null.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select docTitle from [User] where [User].StaffId = Staff_Id")]
        public string UserName { get; set; }

        /// <summary>
        /// Null when ExtensionRowId is null or no ExtensionRow has that ID, since the scalar
        /// subquery then yields no value.
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT [Position] from [ExtensionRow] WHERE [ID] = ExtensionRowId")]
        public int? Position { get; set; }

        /// <summary>
        /// Set by TaskActionLogEntryHandler.MarkGroups after each read: true when another entry in
        /// the same loaded list names this entry as its ParentId.
        /// </summary>
        [Mapping(Field.ObjectRelation)]
        public bool IsGroup { get; set; }

        public TaskActionLogEntry() { }

        /// <summary>
        /// Throws if message or user is null, and keeps only the user's StaffId. ParentId defaults
        /// to null, which makes a top-level entry unless UpdateParentId links it later.
        /// </summary>
        public TaskActionLogEntry(long taskGuideInstanceId, string itemKey, DateTime timeStamp, bool success, string message, UserInfo user, string actionTitle, Guid? extensionRowId, bool showRowNumber, TaskGuideLogType actionType, bool unseenAlert, long? parentId = null)
        {
            Condition.Requires(message, "message").IsNotNull();
            Condition.Requires(user, "user").IsNotNull();
            TaskGuideInstance_Id = taskGuideInstanceId;
            ItemKey = itemKey;
            TimeStamp = timeStamp;
            Success = success;
            Message = message;
            Staff_Id = user.StaffId;
            ActionTitle = actionTitle;
            ExtensionRowId = extensionRowId;
            ShowRowNumber = showRowNumber;
            ActionType = actionType;
            UnseenAlert = unseenAlert;
            ParentId = parentId;
        }

        /// <summary>
        /// Takes the staff id directly and does not check it. There is no parentId parameter, so
        /// ParentId stays null.
        /// </summary>
        public TaskActionLogEntry(long taskGuideInstanceId, string itemKey, DateTime timeStamp, bool success, string message, int userStafId, string actionTitle, Guid? extensionRowId, bool showRowNumber, TaskGuideLogType actionType, bool unseenAlert)
        {
            Condition.Requires(message, "message").IsNotNull();
            TaskGuideInstance_Id = taskGuideInstanceId;
            ItemKey = itemKey;
            TimeStamp = timeStamp;
            Success = success;
            Message = message;
            Staff_Id = userStafId;
            ActionTitle = actionTitle;
            ExtensionRowId = extensionRowId;
            ShowRowNumber = showRowNumber;
            ActionType = actionType;
            UnseenAlert = unseenAlert;
        }

        /// <summary>
        /// The group check runs first, so an entry that is a group and also has a ParentId still
        /// gets a group DTO. For example, if a loaded entry has ParentId 5, entry 5 yields
        /// ActionLogGroupEntryDTO and the child yields ActionLogGroupItemEntryDTO carrying 5.
        /// IsGroup stays false on entries not loaded through the handler's read methods.
        /// </summary>
        public ActionLogEntryDTO PopulateDTO(string taskGuideKey, bool localize)
        {
            if (IsGroup)
                return new ActionLogGroupEntryDTO(Id, ActionType, ItemKey, TimeStamp, Success, Message, ActionTitle, UserName, ExtensionRowId, Position, ShowRowNumber, UnseenAlert, taskGuideKey, localize);
            else if (ParentId.HasValue)
                return new ActionLogGroupItemEntryDTO(Id, ActionType, ItemKey, TimeStamp, Success, Message, ActionTitle, UserName, ExtensionRowId, Position, ShowRowNumber, UnseenAlert, ParentId.Value, taskGuideKey, localize);
            else
                return new ActionLogEntryDTO(Id, ActionType, ItemKey, TimeStamp, Success, Message, ActionTitle, UserName, ExtensionRowId, Position, ShowRowNumber, UnseenAlert, taskGuideKey, localize);
        }
    }

    public class TaskActionLogEntryHandler
    {
        protected static readonly ILog logger = LogManager.GetLogger(typeof(TaskActionLogEntryHandler));
        protected GenericHandler<TaskActionLogEntry> Handler { get; set; }

        public TaskActionLogEntryHandler()
        {
            Handler = new GenericHandler<TaskActionLogEntry>();
        }

        public long Save(TaskActionLogEntry entry)
        {
            return (long)Handler.Create(entry);
        }

        /// <summary>
        /// Saves one by one in input order, so the returned ids match the entries index for index.
        /// No transaction is opened here, so a failure partway through leaves the earlier entries
        /// saved.
        /// </summary>
        public List<long> Save(IEnumerable<TaskActionLogEntry> entries)
        {
            var result = new List<long>();
            foreach (var entry in entries)
            {
                var id = Save(entry);
                result.Add(id);
            }
            return result;
        }

        public void UpdateParentId(long id, long parentId)
        {
            // Supplies no object to create; it only sets ParentId on the entry with this id,
            // placing it under group parentId.
            Handler.Upsert(id, () => null, e => e.ParentId = parentId);
        }

        public List<TaskActionLogEntry> GetLogEntriesForTask(long taskGuideInstanceId, string itemKey)
        {
            // Newest first. Id DESC orders entries that share a timestamp. A group is detected
            // only if one of its children is among the rows this filter returns.
            var entries = Handler.Read("TaskGuideInstance_Id = @taskGuideInstanceId and ItemKey = @itemKey", new { taskGuideInstanceId = taskGuideInstanceId, itemKey = itemKey }, -1, "TimeStamp DESC, Id DESC");
            MarkGroups(entries);
            return entries;
        }

        public List<TaskActionLogEntry> GetAllLogEntriesForTaskGuide(long taskGuideInstanceId)
        {
            var entries = Handler.Read("TaskGuideInstance_Id = @taskGuideInstanceId", new { taskGuideInstanceId = taskGuideInstanceId }, -1, "TimeStamp DESC, Id DESC");
            MarkGroups(entries);
            return entries;
        }

        public List<TaskActionLogEntry> GetAllAlertLogsForTaskGuide(long taskGuideInstanceId)
        {
            // Only unseen entries are loaded, so a parent is marked as a group only while at least
            // one child is still unseen.
            var entries = Handler.Read("TaskGuideInstance_Id = @taskGuideInstanceId AND UnseenAlert = 1", new { taskGuideInstanceId = taskGuideInstanceId }, -1, "TimeStamp DESC, Id DESC");
            MarkGroups(entries);
            return entries;
        }

        public IEnumerable<LogPositionsResult> GetLogPositionInfo(long taskGuideInstanceId)
        {
            var dbh = new DBHandler();
            // The left join leaves Position null when the ExtensionRow is gone. The where clause
            // excludes null ExtensionRowId, so reading it as a non-nullable Guid is sound.
            var com = dbh.Command(
@"
select [TaskGuideTaskActionLogEntry].[Id], [TaskGuideTaskActionLogEntry].[ExtensionRowId], [ExtensionRow].[Position]
from [TaskGuideTaskActionLogEntry]
left join [ExtensionRow] on [ExtensionRow].[Id] = [TaskGuideTaskActionLogEntry].[ExtensionRowId]
where
  [TaskGuideTaskActionLogEntry].[ExtensionRowId] is not null
  and [TaskGuideTaskActionLogEntry].[TaskGuideInstance_Id] = @taskGuideInstanceId
  and [TaskGuideTaskActionLogEntry].[ItemKey] is not null").Parameter("taskGuideInstanceId", taskGuideInstanceId);
            return com.Read(r => new LogPositionsResult
            {
                Id = r.GetWithCastStruct<long>("Id"),
                ExtensionRowId = r.GetWithCastStruct<Guid>("ExtensionRowId"),
                Position = r.GetWithCastStructNullable<int>("Position")
            });
        }

        /// <summary>
        /// Matches the entry itself and its direct children only; grandchildren are not touched.
        /// Each match is upserted with UnseenAlert false, and the upsert results are returned. A
        /// null read gives an empty list, not null.
        /// </summary>
        public List<TaskActionLogEntry> FindAndRemoveLogAlerts(long logId)
        {
            List<TaskActionLogEntry> result = null;
            var foundLogs = Handler.Read("Id = @logId or ParentId = @logId", new { logId }, 0, null, useLock: true);

            if (foundLogs != null)
            {
                result = foundLogs.Select(log => Handler.Upsert(log.Id, () => null, e => e.UnseenAlert = false)).ToList();
            }

            return result ?? new List<TaskActionLogEntry>();
        }

        public void RemoveAllLogAlertsFromTaskGuide(long taskGuideInstanceId)
        {
            var dbh = new DBHandler();
            // Clears alerts on every entry of the instance, whatever its ItemKey. UPDLOCK with
            // HOLDLOCK keeps the update locks until the surrounding transaction ends. The single
            // value is passed positionally for @param1.
            dbh.ExecuteNonQuery(@"
update [TaskGuideTaskActionLogEntry] WITH (UPDLOCK, HOLDLOCK) 
set UnseenAlert = 0
where
  [TaskGuideTaskActionLogEntry].[TaskGuideInstance_Id] = @param1",
                taskGuideInstanceId);
        }

        /// <summary>
        /// For example, entries 10, 11 and 12, where 11 and 12 have ParentId 10, give groupIds
        /// {10}. Only entry 10 becomes a group. Every entry is reassigned, so a stale true is
        /// cleared.
        /// </summary>
        private void MarkGroups(List<TaskActionLogEntry> entries)
        {
            var groupIds = entries.Where(e => e.ParentId.HasValue).Select(e => e.ParentId.Value).ToHashSet();
            entries.DoForEach(e => e.IsGroup = groupIds.Contains(e.Id));
        }
    }
}
