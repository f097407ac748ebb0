/*
 * Keeps one record per pair of task guide instance and web push action, stamped with a start time,
 * through a generic mapped handler. CreateOrUpdate looks the pair up first, then either inserts a
 * record or refreshes the start time of the one found, so repeated calls for the same pair keep a
 * single record. Delete removes that record when present, and GetActionIdsFromTaskGuideInstance
 * lists the action ids still recorded for an instance.
 */
using PrivaVia.Database.Generic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideWebPushPendingAsync")]
    public class WebPushPendingAsync
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long TaskGuideInstance_Id { get; protected set; }
        public long TaskGuideBaseAction_Id { get; protected set; }
        public DateTime StartedTime { get; protected set; }

        public WebPushPendingAsync() { }

        public WebPushPendingAsync(long taskGuideInstance_Id, long taskGuideBaseAction_Id, DateTime startedTime)
        {
            TaskGuideInstance_Id = taskGuideInstance_Id;
            TaskGuideBaseAction_Id = taskGuideBaseAction_Id;
            StartedTime = startedTime;
        }

        public void SetStartedTime(DateTime startedTime)
        {
            StartedTime = startedTime;
        }
    }

    public class WebPushPendingAsyncHandler
    {
        protected GenericHandler<WebPushPendingAsync> Handler { get; set; }

        public WebPushPendingAsyncHandler()
        {
            Handler = new GenericHandler<WebPushPendingAsync>();
        }

        public HashSet<long> GetActionIdsFromTaskGuideInstance(long instanceId)
        {
            // Duplicate action ids collapse into one entry of the set.
            return Handler.Read("TaskGuideInstance_Id = @instanceId", new { instanceId })
                .Select(pendingAsync => pendingAsync.TaskGuideBaseAction_Id)
                .ToHashSet();
        }

        private WebPushPendingAsync GetFromActionIdNullable(long taskGuideInstanceId, long webPushActionId)
        {
            // The array values fill @param1 and @param2 in that order, and the result is null when
            // no record matches.
            var pendingAsync = Handler.ReadSingleNullable("TaskGuideInstance_Id = @param1 and TaskGuideBaseAction_Id = @param2", new object[]{taskGuideInstanceId, webPushActionId});
            return pendingAsync;
        }

        public void CreateOrUpdate(long taskGuideInstanceId, long webPushActionId)
        {
            var pendingAsync = GetFromActionIdNullable(taskGuideInstanceId, webPushActionId);
            // Local server time, not UTC, is stored, and an existing record gets its start time
            // reset to now.
            var startedTime = DateTime.Now;
            if (pendingAsync == null)
            {
                Handler.Create(new WebPushPendingAsync(taskGuideInstanceId, webPushActionId, startedTime));
            }
            else
            {
                pendingAsync.SetStartedTime(startedTime);
                Handler.Update(pendingAsync);
            }
        }

        public void Delete(long taskGuideInstanceId, long webPushActionId)
        {
            var pendingAsync = GetFromActionIdNullable(taskGuideInstanceId, webPushActionId);
            // Deleting a pair that has no record does nothing.
            if (pendingAsync != null)
                Handler.Delete(pendingAsync);
        }
    }
}
