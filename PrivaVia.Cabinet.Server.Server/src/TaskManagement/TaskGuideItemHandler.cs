/*
 * Reads and writes TaskGuideItem rows through a generic mapper, either by id or by the owning
 * guide's id together with an item key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuideItemHandler
    {
        protected static readonly ILog logger = LogManager.GetLogger(typeof (TaskGuideItemHandler));

        protected GenericHandler<TaskGuideItem> TaskGuideItemBaseHandler { get; set; }

        public TaskGuideItemHandler()
        {
            TaskGuideItemBaseHandler = new GenericHandler<TaskGuideItem>();
        }

        public void Save(TaskGuideItem item)
        {
            // Persists through the mapper's Update rather than Create.
            TaskGuideItemBaseHandler.Update(item);
        }

        public TaskGuideItem Get(Int64 id)
        {
            return TaskGuideItemBaseHandler.Get(id);
        }

        public TaskGuideItem GetNullable(Int64 id)
        {
            return TaskGuideItemBaseHandler.GetNullable(id);
        }

        /// <summary>
        /// Returns one key per item row of the guide, in the order the read yields them. Duplicate
        /// or null keys are passed through unchanged.
        /// </summary>
        public List<string> GetItemKeysFromTaskGuide(Int64 taskGuideId)
        {
            IEnumerable<TaskGuideItem> taskGuideItems =
                TaskGuideItemBaseHandler.Read("TaskGuide_Id = @param1", taskGuideId);
            var stringItems = taskGuideItems.Select(tgi => tgi.ItemKey);
            return stringItems.ToList();
        }

        /// <summary>
        /// Takes the first row matching both guide and key, or null when none matches. Extra
        /// matches are not reported.
        /// </summary>
        public TaskGuideItem GetFromItemKey(Int64 taskGuide_Id, string itemKey)
        {
            var items = TaskGuideItemBaseHandler.Read("TaskGuide_Id = @param1 and ItemKey = @param2", taskGuide_Id, itemKey);

            TaskGuideItem taskGuideItem = items.FirstOrDefault();

            return taskGuideItem;
        }
    }
}
