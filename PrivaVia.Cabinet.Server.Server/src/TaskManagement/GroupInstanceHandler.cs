/*
 * Reads GroupInstance rows for a task guide instance and keeps one row per key up to date.
 * ModifyIfNeeded reads the row first and then creates or updates it only when needed.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using System.Collections.Generic;
    using System.Linq;
    using PrivaVia.Database.Generic;
    using log4net;

    public class GroupInstanceHandler
    {
        protected static readonly ILog logger = LogManager.GetLogger(typeof(GroupInstanceHandler));

        protected GenericHandler<GroupInstance> Handler { get; set; }

        public GroupInstanceHandler()
        {
            this.Handler = new GenericHandler<GroupInstance>();
        }

        public IReadOnlyDictionary<string, GroupInstance> GetFromTaskGuideInstance(long taskGuideInstanceId)
        {
            // Rows are ordered by Id. ToDictionary throws ArgumentException if two rows of the
            // same instance share a key.
            var result = this.Handler.Read("TaskGuideInstance_Id = @taskGuideInstanceId", new { taskGuideInstanceId }, 0, orderBy: "Id");
            return result.ToDictionary(groupInstance => groupInstance.Key);
        }

        public GroupInstance? GetFromKeyNullable(long taskGuideInstanceId, string key)
        {
            // Key is bracketed because it is a reserved word in SQL. The method returns null when
            // no row matches.
            var result = this.Handler.ReadSingleNullable("TaskGuideInstance_Id = @param1 and [Key] = @param2", taskGuideInstanceId, key);

            return result;
        }

        /// <summary>
        /// Creates the row when it is missing and updates it only when the flag differs. Calling it
        /// again with the same value writes nothing.
        /// </summary>
        public void ModifyIfNeeded(long taskGuideInstanceId, string key, bool active)
        {
            var gi = this.GetFromKeyNullable(taskGuideInstanceId, key);
            if (gi is null)
            {
                this.Handler.Create(new GroupInstance(taskGuideInstanceId, key, active));
            }
            else if (active != gi.Active)
            {
                gi.SetActive(active);
                this.Handler.Update(gi);
            }
        }
    }
}
