/*
 * Stores and looks up the single task guide instance tied to a case node, and deletes one together
 * with all its dependent rows. Lookups by case node go through GetFromCaseNodeId, which
 * CreateOrUpdate and UpdateForCaseNodeId both build on, and which treats more than one row per
 * node as an error. Two queries skip the generic handler and run raw SQL through a new DBHandler.
 * Removal runs a fixed sequence of deletes on one shared DBHandler, with child tables first and
 * the instance row last, and builds most statements with SimpleDelete and ComplexDelete.
 */
using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuideInstanceHandler
    {
        /// <summary>
        /// Generic mapper for the TaskGuideInstance table, used for every read and write of the
        /// instance row itself, including its final delete in Remove.
        /// </summary>
        protected GenericHandler<TaskGuideInstance> Handler { get; set; }

        public TaskGuideInstanceHandler()
        {
            Handler = new();
        }

        public void Update(TaskGuideInstance taskGuideInstance)
        {
            Handler.Update(taskGuideInstance);
        }

        /// <summary>
        /// With no instance for the node, a new one is created. Otherwise the existing object is
        /// switched to the new guide through SetNewGuide and updated, so the node keeps one
        /// instance across guide changes. Throws InvalidOperationException if the node already has
        /// more than one instance.
        /// </summary>
        public TaskGuideInstance CreateOrUpdate(
            long caseNodeId, long taskGuideId, string taskGuideKey, LayoutVersionEnum defaultLayoutVersion,
            NgDPMainDocumentType defaultNgDPMainDocument)
        {
            // Passing throwOnMissing false turns the no-row case into null instead of
            // MissingResourceException, and that null is what selects the create branch.
            TaskGuideInstance taskGuideInstance = GetFromCaseNodeId(caseNodeId, throwOnMissing: false);

            if (taskGuideInstance == null)
            {
                taskGuideInstance = new TaskGuideInstance(taskGuideId, taskGuideKey, caseNodeId, defaultLayoutVersion, defaultNgDPMainDocument);
                Handler.Create(taskGuideInstance);
            }
            else
            {
                taskGuideInstance.SetNewGuide(taskGuideId, taskGuideKey, defaultLayoutVersion, defaultNgDPMainDocument);
                Handler.Update(taskGuideInstance);
            }

            return taskGuideInstance;
        }

        public TaskGuideInstance Get(Int64 id)
        {
            return Handler.Get(id);
        }

        public TaskGuideInstance GetFromCaseNodeId(long caseNodeId, bool throwOnMissing = true)
        {
            var instances = Handler.Read($"{nameof(TaskGuideInstance.CaseNodeId)} = @param1", caseNodeId);

            if (instances.Count == 0)
            {
                if (throwOnMissing)
                    throw new MissingResourceException($"No task guide created for case with node id {caseNodeId}.");
                return null;
            }

            // A case node may map to at most one instance, so duplicates are reported instead of
            // one being picked.
            if (instances.Count > 1)
                throw new InvalidOperationException($"Found more than one TaskGuideInstance for case node id '{caseNodeId}'.");

            var instance = instances[0];
            return instance;
        }

        /// <summary>
        /// Reads only the TaskGuideKey column instead of loading the whole instance. Returns null
        /// when the node has no instance, and throws on duplicates in the same way as
        /// GetFromCaseNodeId.
        /// </summary>
        public string GetTaskGuideKeyFromCaseNodeId(long caseNodeId)
        {
            string queryText =
                $@"SELECT TaskGuideKey FROM TaskGuideInstance WHERE CaseNodeId = @param1";

            var queryResult = new DBHandler().SqlQuery(queryText, caseNodeId);

            if (queryResult.Tables != null && queryResult.Tables[0].Rows.Count > 0)
            {
                if (queryResult.Tables[0].Rows.Count > 1)
                    throw new InvalidOperationException(
                        string.Format("Found more than one TaskGuideInstance for case node id '{0}'.", caseNodeId));

                // Takes the first column of the single row. A NULL key comes back as an empty
                // string, because DBNull.ToString returns string.Empty.
                return queryResult.Tables[0].Rows[0].ItemArray[0].ToString();
            }

            return null;
        }

        public bool IsTaskGuideInUse(long taskGuideId)
        {
            // EXISTS stops at the first matching row, and the CAST to BIT makes the scalar arrive
            // as a bool, which is what lets the unboxing cast below work: 1 means some instance
            // uses the guide, 0 means none does.
            string queryText = "SELECT CAST ( case when exists ( select 1 from TaskGuideInstance where TaskGuide_Id = @param1 ) then 1 else 0 end AS BIT)";

            var dbHandler = new DBHandler();

            return (bool)dbHandler.ExecuteScalar(queryText, taskGuideId);
        }

        /// <summary>
        /// Performs the same guide switch as the update branch of CreateOrUpdate, but the instance
        /// must already exist. GetFromCaseNodeId with its default throwOnMissing raises
        /// MissingResourceException when the node has none.
        /// </summary>
        public void UpdateForCaseNodeId(
            long caseNodeId, long taskGuideId, string taskGuideKey, LayoutVersionEnum defaultLayoutVersion,
            NgDPMainDocumentType defaultNgDPMainDoucment)
        {
            var taskGuideInstance = this.GetFromCaseNodeId(caseNodeId);
            taskGuideInstance.SetNewGuide(taskGuideId, taskGuideKey, defaultLayoutVersion, defaultNgDPMainDoucment);

            Handler.Update(taskGuideInstance);
        }

        public void Remove(long tgiId)
        {
            var dbHandler = new DBHandler();
            Remove(dbHandler, tgiId);
        }

        /// <summary>
        /// Order matters wherever a delete reads another table. The three ComplexDelete steps find
        /// their rows through TaskGuideTaskDynamicListData, so they run before that table is
        /// cleared. RemoveSimpleNotes reaches notes by joining TaskGuideItemInstance, so it runs
        /// before the item instances are removed.
        /// </summary>
        private void Remove(DBHandler dbHandler, long tgiId)
        {
            RemoveTaskGuideTaskActionLogEntry(dbHandler, tgiId);
            RemoveTaskGuideAssignedDossier(dbHandler, tgiId);

            // Tasks are the only things with dynamic lists, so remove dynamic list data before tasks
            RemoveTaskGuideCasePartyDynamicListData(dbHandler, tgiId);
            RemoveTaskGuideMatterDynamicListData(dbHandler, tgiId);
            RemoveTaskGuideSelfServiceDynamicListData(dbHandler, tgiId);
            RemoveTaskGuideTaskDynamicListData(dbHandler, tgiId);

            RemoveSimpleNotes(dbHandler, tgiId);
            RemoveTaskGuideItemInstance(dbHandler, tgiId);
            RemoveTaskGuideFindDossierWhereLock(dbHandler, tgiId);
            RemoveTaskGuideWebPushPendingAsync(dbHandler, tgiId);

            RemoveTaskGuideGroupInstance(dbHandler, tgiId);

            // Deletes the instance row by primary key, last, after every table keyed by its id has
            // been cleared.
            this.Handler.Delete("Id = @param1", tgiId);
        }

        private void RemoveTaskGuideTaskActionLogEntry(DBHandler dbHandler, long taskGuideInstanceId)
        {
            var deleteTaskGuideTaskActionLogEntryStatement = SimpleDelete("TaskGuideTaskActionLogEntry");
            dbHandler.ExecuteNonQuery(deleteTaskGuideTaskActionLogEntryStatement, taskGuideInstanceId);
        }

        private void RemoveTaskGuideAssignedDossier(DBHandler dbHandler, long taskGuideInstanceId)
        {
            var deleteAssignedDossierTaskStatement = SimpleDelete("TaskGuideAssignedDossier");
            dbHandler.ExecuteNonQuery(deleteAssignedDossierTaskStatement, taskGuideInstanceId);
        }

        private void RemoveSimpleNotes(DBHandler dbHandler, long taskGuideInstanceId)
        {
            // Notes are not keyed by the instance, so they are reached through its item instances.
            // Matching both Id and PassKey deletes only notes whose pass key agrees with the one
            // stored on the item instance.
            const string deleteSimpleNotesStatement = @"
DELETE [SimpleNote]
  FROM [SimpleNote] AS sn
  INNER JOIN [TaskGuideItemInstance] AS tgi
    ON sn.[Id] = tgi.[NoteId]
    AND sn.[PassKey] = tgi.[NotePassKey]
  WHERE tgi.[TaskGuideInstance_Id] = @param1";
            dbHandler.ExecuteNonQuery(deleteSimpleNotesStatement, taskGuideInstanceId);
        }
        
        private void RemoveTaskGuideTaskDynamicListData(DBHandler dbHandler, long taskGuideInstanceId)
        {
            var deleteDynamicListTaskDataStatement = SimpleDelete("TaskGuideTaskDynamicListData");
            dbHandler.ExecuteNonQuery(deleteDynamicListTaskDataStatement, taskGuideInstanceId);
        }

        private void RemoveTaskGuideCasePartyDynamicListData(DBHandler dbHandler, long taskGuideInstanceId)
        {
            var deleteCasePartyDynamicListDataStatement = ComplexDelete(
                "[TaskGuideCasePartyDynamicListData]",
                "[TaskGuideTaskDynamicListData]",
                "TaskGuideTaskDynamicListData_Id");
            dbHandler.ExecuteNonQuery(deleteCasePartyDynamicListDataStatement, taskGuideInstanceId);
        }

        private void RemoveTaskGuideMatterDynamicListData(DBHandler dbHandler, long taskGuideInstanceId)
        {
            var deleteMatterDynamicListDataStatement = ComplexDelete(
                "[TaskGuideMatterDynamicListData]",
                "[TaskGuideTaskDynamicListData]",
                "TaskGuideTaskDynamicListData_Id");
            dbHandler.ExecuteNonQuery(deleteMatterDynamicListDataStatement, taskGuideInstanceId);
        }

        private void RemoveTaskGuideSelfServiceDynamicListData(DBHandler dbHandler, long taskGuideInstanceId)
        {
            var deleteSelfServiceDynamicListDataStatement = ComplexDelete(
                "[TaskGuideSelfServiceDynamicListData]",
                "[TaskGuideTaskDynamicListData]",
                "TaskGuideTaskDynamicListData_Id");
            dbHandler.ExecuteNonQuery(deleteSelfServiceDynamicListDataStatement, taskGuideInstanceId);
        }

        private void RemoveTaskGuideItemInstance(DBHandler dbHandler, long taskGuideInstanceId)
        {
            var deleteItemInstanceStatement = SimpleDelete("TaskGuideItemInstance");
            dbHandler.ExecuteNonQuery(deleteItemInstanceStatement, taskGuideInstanceId);
        }

        private void RemoveTaskGuideFindDossierWhereLock(DBHandler dbHandler, long taskGuideInstanceId)
        {
            var deleteFindDossierWhereLockStatement = SimpleDelete("TaskGuideFindDossierWhereLock");
            dbHandler.ExecuteNonQuery(deleteFindDossierWhereLockStatement, taskGuideInstanceId);
        }
        
        private void RemoveTaskGuideWebPushPendingAsync(DBHandler dbHandler, long taskGuideInstanceId)
        {
            var deleteWebPushPendingAsyncStatement = SimpleDelete("TaskGuideWebPushPendingAsync");
            dbHandler.ExecuteNonQuery(deleteWebPushPendingAsyncStatement, taskGuideInstanceId);
        }

        private void RemoveTaskGuideGroupInstance(DBHandler dbHandler, long taskGuideInstanceId)
        {
            var deleteGroupInstanceStatement = SimpleDelete("TaskGuideGroupInstance");
            dbHandler.ExecuteNonQuery(deleteGroupInstanceStatement, taskGuideInstanceId);
        }

        private string SimpleDelete(string table)
        {
            return "DELETE FROM [" + table + "] WHERE " + nameof(TaskGuideInstance) + "_Id = @param1";
        }

        /// <summary>
        /// Deletes rows one level below a base table: those whose firstLevelFKSource column holds
        /// the Id of a base row that belongs to the instance. For matter data it selects
        /// TaskGuideTaskDynamicListData.Id for the instance and deletes matter rows whose
        /// TaskGuideTaskDynamicListData_Id is in that set. Callers pass names already bracketed,
        /// whereas SimpleDelete adds the brackets itself.
        /// </summary>
        private string ComplexDelete(string firstLevelTable, string baseTable, string firstLevelFKSource)
        {
            return $@"
DELETE FROM {firstLevelTable} WHERE
  {firstLevelTable}.{firstLevelFKSource} IN
    (SELECT {baseTable}.Id FROM {baseTable} WHERE
      {baseTable}.{nameof(TaskGuideInstance)}_Id = @param1)
";
        }
    }
}
