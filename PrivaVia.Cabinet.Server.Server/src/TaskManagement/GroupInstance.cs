/*
 * Stores, for one task guide instance, whether a group identified by key is active, in the
 * "TaskGuideGroupInstance" relation. Instances built in code start with Id -1, and SetActive
 * changes the flag before the row is written back.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using PrivaVia.Database.Generic;

    [Relation("TaskGuideGroupInstance")]
    public class GroupInstance
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long TaskGuideInstance_Id { get; protected set; }

        public string Key { get; protected set; }

        public bool Active { get; protected set; }

        public GroupInstance()
        {
        }

        /// <summary>
        /// Only passes defaultActive on as the active flag; it applies no other defaulting.
        /// </summary>
        public static GroupInstance GetDefault(long taskGuideInstance_Id, string key, bool defaultActive)
        {
            var result = new GroupInstance(taskGuideInstance_Id, key, defaultActive);
            return result;
        }

        public GroupInstance(long taskGuideInstanceId, string key, bool active)
        {
            // Instances built through this constructor carry Id -1 rather than a stored key.
            this.Id = -1;
            this.TaskGuideInstance_Id = taskGuideInstanceId;
            this.Key = key;
            this.Active = active;
        }

        public void SetActive(bool active)
        {
            this.Active = active;
        }
    }
}
