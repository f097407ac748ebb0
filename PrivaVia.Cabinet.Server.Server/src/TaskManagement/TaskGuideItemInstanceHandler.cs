/*
 * Loads and upserts TaskGuideItemInstance rows of a task guide instance, finding a single row by
 * instance id plus item key, or by note id.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuideItemInstanceHandler
    {
        protected GenericHandler<TaskGuideItemInstance> Handler { get; set; }

        public TaskGuideItemInstanceHandler()
        {
            Handler = new GenericHandler<TaskGuideItemInstance>();
        }

        public IReadOnlyDictionary<string, TaskGuideItemInstance> GetFromTaskGuideInstance(long instanceId)
        {
            var readOnlyCollection = Handler.Read($"{nameof(TaskGuideItemInstance.TaskGuideInstance_Id)} = @instanceId",
                new {instanceId});
            return readOnlyCollection.ToDictionary(itemInstance => itemInstance.ItemKey);
        }

        public TaskGuideItemInstance GetFromItemKeyNullable(long instanceId, string itemKey)
        {
            var itemInstance = Handler.ReadSingleNullable(
                $"{nameof(TaskGuideItemInstance.TaskGuideInstance_Id)} = @param1 and {nameof(TaskGuideItemInstance.ItemKey)} = @param2",
                instanceId, itemKey);

            return itemInstance;
        }

        public TaskGuideItemInstance GetFromNoteId(string noteId)
        {
            // No matching row leads to MissingResourceException, while more than one makes
            // SingleOrDefault throw InvalidOperationException.
            var itemInstance = Handler.Read($"{nameof(TaskGuideItemInstance.NoteId)} = @param1", noteId).SingleOrDefault();

            if (itemInstance == null)
                throw new MissingResourceException();

            return itemInstance;
        }

        /// <summary>
        /// Matches on instance id and item key. On a match, the existing Id is copied onto the new
        /// object, so Update overwrites the stored row with the whole new state; for example, a
        /// GetDefault instance with Id -1 takes the stored row's id.
        /// </summary>
        public void CreateOrUpdate(TaskGuideItemInstance newItemInstance)
        {
            var existingInstance =
                GetFromItemKeyNullable(newItemInstance.TaskGuideInstance_Id, newItemInstance.ItemKey);

            if (existingInstance == null)
            {
                Handler.Create(newItemInstance);
            }
            else
            {
                newItemInstance.SetId(existingInstance.Id);
                Handler.Update(newItemInstance);
            }
        }
    }
}
