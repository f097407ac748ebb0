/*
 * Reads, creates, updates and deletes TaskGuide rows through a GenericHandler, and removes a guide
 * together with all its dependent rows by running raw SQL deletes. Remove runs a fixed sequence of
 * deletes that clears child tables before the tables they are found through, and deletes the
 * TaskGuide row itself last. Its query text comes from SimpleDelete, ComplexDelete,
 * ComplexTwoLevelDelete and the ItemAction helpers, which all locate rows through the guide id
 * bound as @param1. One DBHandler is created per Remove call and shared by every raw SQL step;
 * approval processes are removed through their own service instead. Lookup by key and checksum
 * expects at most one matching row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using log4net;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Variants;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ApprovalProcess;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.NgDP;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuideHandler
    {
        /// <summary>
        /// Generic data access for TaskGuide, used by Get, GetNullable, the key/checksum Read,
        /// Update, Save and the final row delete in Remove. The raw SQL cleanup steps go through a
        /// DBHandler instead.
        /// </summary>
        protected GenericHandler<TaskGuide> Handler { get; set; }

        /// <summary>
        /// Each TaskGuideHandler gets its own GenericHandler; subclasses can replace it through the
        /// protected setter.
        /// </summary>
        public TaskGuideHandler()
        {
            Handler = new GenericHandler<TaskGuide>();
        }

        public TaskGuide Get(long id, bool useLock = false)
        {
            return Handler.Get(id, useLock);
        }

        public TaskGuide GetNullable(long id, bool useLock = false)
        {
            return Handler.GetNullable(id, useLock);
        }

        /// <summary>
        /// Zero matches throws MissingResourceException when throwOnMissing is true and returns
        /// null otherwise. More than one match always logs a fatal message and throws
        /// InvalidOperationException, whatever throwOnMissing says.
        /// </summary>
        public TaskGuide Get(string taskGuideKey, string checksum, bool throwOnMissing = true, bool useLock = false)
        {
            var parameters = new Dictionary<string, object>
            {
                {"@taskGuideKey", taskGuideKey},
                {"@checksum", checksum}
            };
            // The key and checksum go in as named parameters rather than as text in the condition.
            // useLock is passed through to Read unchanged.
            List<TaskGuide> taskGuides = Handler.Read("TaskGuideKey = @taskGuideKey and Checksum = @checksum", parameters, -1, null, null, null, useLock);

            if (taskGuides.Count == 0)
            {
                if (throwOnMissing)
                {
                    throw new MissingResourceException($"No TaskGuide found for TaskGuideKey '{taskGuideKey}' and Checksum '{checksum}'.");
                }
                else
                {
                    return null;
                }
            }
            if (taskGuides.Count > 1)
            {
                // The log names only the first two ids, even when more than two rows match.
                Logger.Fatal($"Found more than one TaskGuide for TaskGuideKey '{taskGuideKey}' and Checksum '{checksum}'. This must be fixed by patching a new dummy TaskGuide.Checksum for one of TaskGuide.id = {taskGuides[0].Id} or {taskGuides[1].Id}. Do some sanity checking in the database to determine which one should be the dummy.");
                throw new InvalidOperationException($"Found more than one TaskGuide for TaskGuideKey '{taskGuideKey}' and Checksum '{checksum}'.");
            }

            return taskGuides[0];
        }

        /// <summary>
        /// Unlike Get, this counts rows under NOLOCK. SQL Server therefore also counts rows written
        /// by transactions that have not committed yet, which Get may not see.
        /// </summary>
        public bool UncommittedExists(string taskGuideKey, string checksum)
        {
            var dbHandler = new DBHandler();
            // The value is cast to Int32 because SQL Server returns count(*) as int. Any count
            // above zero gives true. The key and checksum bind positionally to @param1 and
            // @param2.
            var exists = (Int32)dbHandler.ExecuteScalar("SELECT count(*) FROM TaskGuide WITH (NOLOCK) WHERE TaskGuideKey = @param1 and Checksum = @param2", taskGuideKey, checksum) > 0;
            return exists;
        }

        public void Update(TaskGuide guide)
        {
            Handler.Update(guide);
        }

        public long Save(TaskGuide guide)
        {
            return (long)Handler.Create(guide);
        }

        /// <summary>
        /// Creates one DBHandler that every raw SQL step of the removal shares.
        /// </summary>
        public void Remove(long taskGuideId)
        {
            var dbHandler = new DBHandler();
            Remove(dbHandler, taskGuideId);
        }

        /// <summary>
        /// The order matters because each nested SELECT finds child rows through parent rows that
        /// still exist. If a parent table were cleared earlier, the later steps could no longer
        /// reach its children.
        /// </summary>
        private void Remove(DBHandler dbHandler, long taskGuideId)
        {
            // State validations are reached through TaskGuideItem and TaskGuideBaseAction, and
            // validators through TaskGuideVariable. Both go first, while all three still exist.
            RemoveTaskGuideStateValidation(dbHandler, taskGuideId);
            RemoveTaskGuideStateValidator(dbHandler, taskGuideId);

            // Script imports and item action values are selected by ItemAction_Id, so they go
            // before RemoveTaskGuideItemAction. Item actions in turn are resolved through
            // TaskGuideItem and TaskGuideBaseAction.
            RemoveTaskGuideScriptImport(dbHandler, taskGuideId);
            RemoveTaskGuideItemActionValue(dbHandler, taskGuideId);
            RemoveTaskGuideItemAction(dbHandler, taskGuideId);
            RemoveTaskGuideSelfServiceTaskItem(dbHandler, taskGuideId);
            // These three tables are found by TaskGuideBaseAction_Id, so they must be cleared
            // before RemoveTaskGuideBaseAction.
            RemoveTaskGuideActionTaskAction(dbHandler, taskGuideId);
            RemoveTaskGuideWebPushPendingAsync(dbHandler, taskGuideId);
            RemoveTaskGuideWebPushAction(dbHandler, taskGuideId);
            RemoveTaskGuideBaseAction(dbHandler, taskGuideId);
            RemoveTaskGuideActionTaskItem(dbHandler, taskGuideId);
            RemoveTaskGuideWebPushTaskItem(dbHandler, taskGuideId);
            // Form documents are found through TaskGuideForm, so they go before the forms.
            RemoveTaskGuideFormDocument(dbHandler, taskGuideId);
            RemoveTaskGuideForm(dbHandler, taskGuideId);
            RemoveTaskGuideLink(dbHandler, taskGuideId);
            RemoveTaskGuideMailReceiver(dbHandler, taskGuideId);
            // This is the only step that does not use the shared dbHandler; the approval process
            // service does its own deletion.
            RemoveTaskGuideApprovalProcesses(taskGuideId);
            RemoveTaskGuideGroupTaskItem(dbHandler, taskGuideId);
            // Case party items are reached through TaskGuidePartyBaseTaskItem, so they precede it.
            // Matter items likewise precede TaskGuideDossierTaskBaseItem.
            RemoveTaskGuideCasePartyTaskItem(dbHandler, taskGuideId);
            RemoveTaskGuidePartyBaseTaskItem(dbHandler, taskGuideId);
            RemoveTaskGuideCaseInfoTaskItem(dbHandler, taskGuideId);
            RemoveTaskGuideMatterTaskItem(dbHandler, taskGuideId);
            RemoveTaskGuideDossierBaseTaskItem(dbHandler, taskGuideId);
            // Task items and process items are found through TaskGuideItem, which is deleted only
            // a few steps later.
            RemoveTaskGuideTaskItem(dbHandler, taskGuideId);
            RemoveTaskGuideProcessItem(dbHandler, taskGuideId);
            // Group references are cleared before the groups.
            RemoveTaskGuideGroupReference(dbHandler, taskGuideId);
            RemoveTaskGuideGroup(dbHandler, taskGuideId);
            RemoveTaskGuideAutoComplete(dbHandler, taskGuideId);
            // TaskGuideItem goes after every table that is reached through it.
            RemoveTaskGuideItem(dbHandler, taskGuideId);
            // Variables come after RemoveTaskGuideStateValidator, which resolves validators
            // through this table.
            RemoveTaskGuideVariable(dbHandler, taskGuideId);
            RemoveVariants(dbHandler, taskGuideId);
            RemoveTaskGuideConfig(dbHandler, taskGuideId);
            // The TaskGuide row itself is deleted last, through the generic handler.
            Handler.Delete("Id = @param1", taskGuideId);
        }

        /// <summary>
        /// Three passes cover validations attached to task items, validations on base actions that
        /// hang off those task items, and validations on base actions attached directly to the
        /// guide.
        /// </summary>
        private void RemoveTaskGuideStateValidation(DBHandler dbHandler, long taskGuideId)
        {
            // Remove state validation from TaskGuideTaskItem
            var query = ComplexDelete("[TaskGuideStateValidation]", "[TaskGuideItem]", "[TaskGuideTaskItem_Id]");
            dbHandler.ExecuteNonQuery(query, taskGuideId);

            // Remove state validation from TaskGuideBaseAction->TaskGuideTaskItem
            query = ComplexTwoLevelDelete("[TaskGuideStateValidation]", "[TaskGuideBaseAction]", "[TaskGuideItem]", "TaskGuideBaseAction_Id", "Id", "TaskGuideTaskItem_Id", "Id");
            // For guide 7, this deletes validations whose TaskGuideBaseAction_Id is the Id of a
            // base action whose TaskGuideTaskItem_Id is the Id of a TaskGuideItem with
            // TaskGuide_Id = 7.
            dbHandler.ExecuteNonQuery(query, taskGuideId);

            // Remove state validation from TaskGuideBaseAction
            query = ComplexDelete("[TaskGuideStateValidation]", "[TaskGuideBaseAction]", "TaskGuideBaseAction_Id");
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// Validators are matched through the guide's TaskGuideVariable rows, so this must run
        /// before RemoveTaskGuideVariable.
        /// </summary>
        private void RemoveTaskGuideStateValidator(DBHandler dbHandler, long taskGuideId)
        {
            var query = ComplexDelete(
                "[TaskGuideStateValidator]",
                "[TaskGuideVariable]",
                "TaskGuideVariable_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideGroup(DBHandler dbHandler, long taskGuideId)
        {
            var query = SimpleDelete("TaskGuideGroup");
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// Inputs and outputs are found through AutoComplete_Id, so both are deleted before the
        /// TaskGuideAutoComplete rows they point to.
        /// </summary>
        private void RemoveTaskGuideAutoComplete(DBHandler dbHandler, long taskGuideId)
        {
            var input_query = ComplexDelete("TaskGuideAutoCompleteInput", "TaskGuideAutoComplete",
                "AutoComplete_Id");
            dbHandler.ExecuteNonQuery(input_query, taskGuideId);

            var output_query = ComplexDelete("TaskGuideAutoCompleteOutput", "TaskGuideAutoComplete",
                "AutoComplete_Id");
            dbHandler.ExecuteNonQuery(output_query, taskGuideId);

            var query = SimpleDelete("TaskGuideAutoComplete");
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideGroupReference(DBHandler dbHandler, long taskGuideId)
        {
            //Delete from TaskGuideGroupReference table
            var query = SimpleDelete("TaskGuideGroupReference");
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideApprovalProcesses(long taskGuideId)
        {
            var service = new TaskGuideApprovalProcessService();
            service.DeleteByGuideId(taskGuideId);
        }

        private string ItemActionWhereConditionForGuideItems()
        {
            const string itemActionTable = "TaskGuideItemAction";
            const string taskGuideItemTable = "TaskGuideItem";

            const string itemActionSourceId = "Source_Id";
            const string itemActionSourceType = "SourceType";
            var itemActionSourceTypeInt = ((int)ActionSourceType.TaskGuideItem).ToString();
            var result = $@"
{itemActionTable}.{itemActionSourceType} = {itemActionSourceTypeInt}
AND {itemActionTable}.{itemActionSourceId} IN
  (SELECT {taskGuideItemTable}.Id FROM {taskGuideItemTable} WHERE
    {taskGuideItemTable}.TaskGuide_Id = @param1)
";
            return result;
        }

        /// <summary>
        /// Matches item actions of source type TaskAction whose source is a base action hanging off
        /// one of the guide's TaskGuideItem rows. This takes two nested levels: action, then item,
        /// then guide.
        /// </summary>
        private string ItemActionWhereConditionForTaskActionsOnTasks()
        {
            const string taskItemActionTable = "TaskGuideItemAction";
            const string baseActionTable = "TaskGuideBaseAction";
            const string taskGuideItemTable = "TaskGuideItem";

            const string itemActionSourceId = "Source_Id";
            const string baseActionToTaskItemId = "TaskGuideTaskItem_Id";
            const string itemActionSourceType = "SourceType";

            var itemActionSourceTypeInt = ((int)ActionSourceType.TaskAction).ToString();
            var result = $@"
{taskItemActionTable}.{itemActionSourceType} = {itemActionSourceTypeInt}
AND {taskItemActionTable}.{itemActionSourceId} IN
  (SELECT {baseActionTable}.Id FROM {baseActionTable} WHERE 
    {baseActionTable}.{baseActionToTaskItemId} IN
      (SELECT {taskGuideItemTable}.Id FROM {taskGuideItemTable} WHERE
        {taskGuideItemTable}.TaskGuide_Id = @param1))
";
            return result;
        }

        /// <summary>
        /// Uses the same TaskAction source type as the previous fragment, but covers base actions
        /// tied straight to the guide through TaskGuide_Id. Together the two cover both ways a base
        /// action can belong to the guide.
        /// </summary>
        private string ItemActionWhereConditionForActionsOnTaskGuide()
        {
            const string actionItemActionTable = "TaskGuideItemAction";
            const string baseActionTable = "TaskGuideBaseAction";

            const string itemActionSourceId = "Source_Id";
            const string itemActionSourceType = "SourceType";

            var itemActionSourceTypeInt = ((int)ActionSourceType.TaskAction).ToString();
            var result = $@"
{actionItemActionTable}.{itemActionSourceType} = {itemActionSourceTypeInt}
AND {actionItemActionTable}.{itemActionSourceId} IN
  (SELECT {baseActionTable}.Id FROM {baseActionTable} WHERE 
    {baseActionTable}.TaskGuide_Id = @param1)
";
            return result;
        }

        /// <summary>
        /// The three ItemActionValueDelete builders wrap one of the fragments above in a DELETE on
        /// TaskGuideItemActionValue keyed by ItemAction_Id. Each fragment therefore picks the set
        /// of item actions whose values are removed.
        /// </summary>
        private string ItemActionValueDeleteForGuideItems()
        {
            const string itemActionValueTable = "TaskGuideItemActionValue";
            const string itemActionTable = "TaskGuideItemAction";

            const string itemActionValueItemActionId = "ItemAction_Id";
            var result = $@"
DELETE FROM {itemActionValueTable} WHERE
  {itemActionValueTable}.{itemActionValueItemActionId} IN
    (SELECT {itemActionTable}.Id FROM {itemActionTable} WHERE
      {ItemActionWhereConditionForGuideItems()})
";
            return result;
        }

        private string ItemActionValueDeleteForTaskActionsOnTasks()
        {
            const string itemActionValueTable = "TaskGuideItemActionValue";
            const string itemActionTable = "TaskGuideItemAction";

            const string itemActionValueItemActionId = "ItemAction_Id";
            var result = $@"
DELETE FROM {itemActionValueTable} WHERE
  {itemActionValueTable}.{itemActionValueItemActionId} IN
    (SELECT {itemActionTable}.Id FROM {itemActionTable} WHERE
      {ItemActionWhereConditionForTaskActionsOnTasks()})
";
            return result;
        }

        private string ItemActionValueDeleteForActionsOnTaskGuide()
        {
            const string itemActionValueTable = "TaskGuideItemActionValue";
            const string itemActionTable = "TaskGuideItemAction";

            const string itemActionValueItemActionId = "ItemAction_Id";
            var result = $@"
DELETE FROM {itemActionValueTable} WHERE
  {itemActionValueTable}.{itemActionValueItemActionId} IN
    (SELECT {itemActionTable}.Id FROM {itemActionTable} WHERE
      {ItemActionWhereConditionForActionsOnTaskGuide()})
";
            return result;
        }

        /// <summary>
        /// The guide-item, task-action and guide-level action sources are all cleared here, one
        /// query each.
        /// </summary>
        private void RemoveTaskGuideScriptImport(DBHandler dbHandler, long taskGuideId)
        {
            string query;

            query = $@"
DELETE FROM TaskGuideScriptImport WHERE
  TaskGuideScriptImport.ItemAction_Id IN
    (SELECT TaskGuideItemAction.Id FROM TaskGuideItemAction WHERE
      {ItemActionWhereConditionForGuideItems()})
";
            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = $@"
DELETE FROM TaskGuideScriptImport WHERE
  TaskGuideScriptImport.ItemAction_Id IN
    (SELECT TaskGuideItemAction.Id FROM TaskGuideItemAction WHERE
      {ItemActionWhereConditionForTaskActionsOnTasks()})
";
            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = $@"
DELETE FROM TaskGuideScriptImport WHERE
  TaskGuideScriptImport.ItemAction_Id IN
    (SELECT TaskGuideItemAction.Id FROM TaskGuideItemAction WHERE
      {ItemActionWhereConditionForActionsOnTaskGuide()})
";
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// Uses the same three passes as the item actions, and has to run before
        /// RemoveTaskGuideItemAction deletes the rows these subqueries select.
        /// </summary>
        private void RemoveTaskGuideItemActionValue(DBHandler dbHandler, long taskGuideId)
        {
            string query;

            query = ItemActionValueDeleteForGuideItems();
            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = ItemActionValueDeleteForTaskActionsOnTasks();
            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = ItemActionValueDeleteForActionsOnTaskGuide();
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// Joins by plain concatenation; the fragment begins with a newline, so the text after
        /// WHERE stays separated.
        /// </summary>
        private string ItemActionDeleteForGuideItems()
        {
            const string itemActionTable = "TaskGuideItemAction";
            return "DELETE FROM " + itemActionTable + " WHERE " + ItemActionWhereConditionForGuideItems();
        }

        private string ItemActionDeleteForTaskActionsOnTasks()
        {
            const string itemActionTable = "TaskGuideItemAction";
            return "DELETE FROM " + itemActionTable + " WHERE " + ItemActionWhereConditionForTaskActionsOnTasks();
        }

        private string ItemActionDeleteForActionsOnTaskGuide()
        {
            const string itemActionTable = "TaskGuideItemAction";
            return "DELETE FROM " + itemActionTable + " WHERE " + ItemActionWhereConditionForActionsOnTaskGuide();
        }

        /// <summary>
        /// All three passes resolve sources through TaskGuideItem and TaskGuideBaseAction, so they
        /// have to run while those rows still exist.
        /// </summary>
        private void RemoveTaskGuideItemAction(DBHandler dbHandler, long taskGuideId)
        {
            //Delete from TaskGuideItemAction table
            string query;

            query = ItemActionDeleteForGuideItems();
            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = ItemActionDeleteForTaskActionsOnTasks();
            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = ItemActionDeleteForActionsOnTaskGuide();
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideItem(DBHandler dbHandler, long taskGuideId)
        {
            var query = SimpleDelete("TaskGuideItem");
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// Process items and plain task items point to TaskGuideItem through TaskGuideItem_Id,
        /// unlike most subtype tables, which use TaskGuideTaskItem_Id.
        /// </summary>
        private void RemoveTaskGuideProcessItem(DBHandler dbHandler, long taskGuideId)
        {
            var query = ComplexDelete("[TaskGuideProcessItem]", "[TaskGuideItem]",
                "TaskGuideItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideLink(DBHandler dbHandler, long taskGuideId)
        {
            var query = SimpleDelete("TaskGuideLink");
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideTaskItem(DBHandler dbHandler, long taskGuideId)
        {
            var query = ComplexDelete("[TaskGuideTaskItem]", "[TaskGuideItem]",
                "TaskGuideItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideForm(DBHandler dbHandler, long taskGuideId)
        {
            var query = SimpleDelete("TaskGuideForm");
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideFormDocument(DBHandler dbHandler, long taskGuideId)
        {
            var query = ComplexDelete("[TaskGuideFormDocument]", "[TaskGuideForm]",
                "Form_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideGroupTaskItem(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexDelete(
                    "[TaskGuideGroupTaskItem]",
                    "[TaskGuideItem]",
                    "TaskGuideTaskItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// The middle level returns TaskGuideTaskItem_Id, not Id. Case party rows are therefore
        /// matched on the party base row's task item id, and only when that id belongs to one of
        /// the guide's items.
        /// </summary>
        private void RemoveTaskGuideCasePartyTaskItem(DBHandler dbHandler, long taskGuideId)
        {
            var query = ComplexTwoLevelDelete(
                "[TaskGuideCasePartyTaskItem]",
                "[TaskGuidePartyBaseTaskItem]",
                "[TaskGuideItem]",
                "TaskGuidePartyBaseTaskItem_Id",
                "TaskGuideTaskItem_Id",
                "TaskGuideTaskItem_Id",
                "Id"
            );

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuidePartyBaseTaskItem(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexDelete(
                    "[TaskGuidePartyBaseTaskItem]",
                    "[TaskGuideItem]",
                    "TaskGuideTaskItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideCaseInfoTaskItem(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexDelete(
                    "[TaskGuideCaseInfoTaskItem]",
                    "[TaskGuideItem]",
                    "TaskGuideTaskItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideMailReceiver(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexDelete(
                    "[TaskGuideMailReceiver]",
                    "[TaskGuideItem]",
                    "TaskGuideTaskItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// Built the same way as the case party query: matter rows are matched on the dossier base
        /// row's TaskGuideTaskItem_Id, restricted to the guide's items.
        /// </summary>
        private void RemoveTaskGuideMatterTaskItem(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexTwoLevelDelete(
                    "[TaskGuideMatterTaskItem]",
                    "[TaskGuideDossierTaskBaseItem]",
                    "[TaskGuideItem]",
                    "TaskGuideDossierTaskBaseItem_Id",
                    "TaskGuideTaskItem_Id",
                    "TaskGuideTaskItem_Id",
                    "Id"
                );

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideDossierBaseTaskItem(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexDelete(
                    "[TaskGuideDossierTaskBaseItem]",
                    "[TaskGuideItem]",
                    "TaskGuideTaskItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// The first pass covers base actions attached to the guide's task items; the second covers
        /// base actions attached directly to the guide.
        /// </summary>
        private void RemoveTaskGuideActionTaskAction(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexTwoLevelDelete(
                    "[TaskGuideActionTaskAction]",
                    "[TaskGuideBaseAction]",
                    "[TaskGuideItem]",
                    "TaskGuideBaseAction_Id",
                    "Id",
                    "TaskGuideTaskItem_Id",
                    "Id"
                );

            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = ComplexDelete(
                "[TaskGuideActionTaskAction]",
                "[TaskGuideBaseAction]",
                "TaskGuideBaseAction_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// Uses the same two passes as RemoveTaskGuideActionTaskAction, one for item-level base
        /// actions and one for guide-level base actions.
        /// </summary>
        private void RemoveTaskGuideWebPushPendingAsync(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexTwoLevelDelete(
                    "[TaskGuideWebPushPendingAsync]",
                    "[TaskGuideBaseAction]",
                    "[TaskGuideItem]",
                    "TaskGuideBaseAction_Id",
                    "Id",
                    "TaskGuideTaskItem_Id",
                    "Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = ComplexDelete(
                "[TaskGuideWebPushPendingAsync]",
                "[TaskGuideBaseAction]",
                "TaskGuideBaseAction_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// Again two passes, item-level and then guide-level, both before
        /// RemoveTaskGuideBaseAction.
        /// </summary>
        private void RemoveTaskGuideWebPushAction(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexTwoLevelDelete(
                    "[TaskGuideWebPushAction]",
                    "[TaskGuideBaseAction]",
                    "[TaskGuideItem]",
                    "TaskGuideBaseAction_Id",
                    "Id",
                    "TaskGuideTaskItem_Id",
                    "Id"
                );

            dbHandler.ExecuteNonQuery(query, taskGuideId);


            query = ComplexDelete(
                "[TaskGuideWebPushAction]",
                "[TaskGuideBaseAction]",
                "TaskGuideBaseAction_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// Removes base actions that belong to the guide's task items and then those tied directly
        /// to the guide. It runs after every table keyed by TaskGuideBaseAction_Id.
        /// </summary>
        private void RemoveTaskGuideBaseAction(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexDelete(
                    "[TaskGuideBaseAction]",
                    "[TaskGuideItem]",
                    "TaskGuideTaskItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = "DELETE FROM [TaskGuideBaseAction] WHERE TaskGuide_Id = @param1";
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideActionTaskItem(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexDelete(
                    "[TaskGuideActionTaskItem]",
                    "[TaskGuideItem]",
                    "TaskGuideTaskItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideWebPushTaskItem(DBHandler dbHandler, long taskGuideId)
        {
            var query =
                ComplexDelete(
                    "[TaskGuideWebPushTaskItem]",
                    "[TaskGuideItem]",
                    "TaskGuideTaskItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        /// <summary>
        /// Record properties are found through their parent property via ParentProperty_Id, so they
        /// must go before TaskGuideSelfServiceTaskProperty. The self-service items themselves go
        /// last.
        /// </summary>
        private void RemoveTaskGuideSelfServiceTaskItem(DBHandler dbHandler, long taskGuideId)
        {
            var query = ComplexDelete(
                "[TaskGuideTaskDocument]", "[TaskGuideItem]", "TaskGuideTaskItem_Id");
            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = ComplexTwoLevelDelete(
                "[TaskGuideSelfServiceTaskRecordProperty]",
                "[TaskGuideSelfServiceTaskProperty]",
                "[TaskGuideItem]",
                "ParentProperty_Id",
                "Id",
                "TaskGuideTaskItem_Id",
                "Id"
            );
            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = ComplexDelete("[TaskGuideSelfServiceTaskProperty]", "[TaskGuideItem]",
                                  "TaskGuideTaskItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);

            query = ComplexDelete("[TaskGuideSelfServiceTaskItem]", "[TaskGuideItem]",
                                  "TaskGuideTaskItem_Id");

            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveTaskGuideVariable(DBHandler dbHandler, long taskGuideId)
        {
            var query = "DELETE FROM [TaskGuideVariable] WHERE TaskGuide_Id = @param1";
            dbHandler.ExecuteNonQuery(query, taskGuideId);
        }

        private void RemoveVariants(DBHandler dbHandler, long taskGuideId)
        {
            var query = $"DELETE FROM [Variants] WHERE TaskGuide_Id = @param1 AND Origin = @param2";
            dbHandler.ExecuteNonQuery(query, taskGuideId, VariantOriginEnum.TaskGuideOrigin);
        }

        private void RemoveTaskGuideConfig(DBHandler dBHandler, long taskguideId)
        {
            const string query = $"DELETE FROM [TaskGuideConfigDEPRECATED] WHERE TaskGuide_Id = @param1"; // We can not reference the deprecated class here because it will fail at run time. Instead we use the name of the table as a string.
            dBHandler.ExecuteNonQuery(query, taskguideId);
        }

        private string SimpleDelete(string table)
        {
            var query = "DELETE FROM [" + table + "] WHERE TaskGuide_Id = @param1";
            return query;
        }

        /// <summary>
        /// Names are inserted exactly as given, with or without brackets. baseTable needs Id and
        /// TaskGuide_Id columns. For example, ("[TaskGuideFormDocument]", "[TaskGuideForm]",
        /// "Form_Id") deletes documents whose Form_Id is the Id of one of the guide's forms.
        /// </summary>
        private string ComplexDelete(string firstLevelTable, string baseTable, string firstLevelFKSource)
        {
            var result = $@"
DELETE FROM {firstLevelTable} WHERE
  {firstLevelTable}.{firstLevelFKSource} IN
    (SELECT {baseTable}.Id FROM {baseTable} WHERE
      {baseTable}.TaskGuide_Id = @param1)
";
            return result;
        }

        private string ComplexTwoLevelDelete(string secondLevelTable, string firstLevelTable, string baseTable,
            string secondLevelFKSource, string firstLevelFKTarget, string firstLevelFKSource, string baseFKTarget)
        {
            var result = $@"
DELETE FROM {secondLevelTable} WHERE
  {secondLevelTable}.{secondLevelFKSource} IN
    (SELECT {firstLevelTable}.{firstLevelFKTarget} FROM {firstLevelTable} WHERE
      {firstLevelTable}.{firstLevelFKSource} IN
        (SELECT {baseTable}.{baseFKTarget} FROM {baseTable} WHERE
          {baseTable}.TaskGuide_Id = @param1))
";
            return result;
        }

        /// <summary>
        /// Used only by the key/checksum Get, to report duplicate matches before throwing.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(TaskGuideHandler));
    }
}
