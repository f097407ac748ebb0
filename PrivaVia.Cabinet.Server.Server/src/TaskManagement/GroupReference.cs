/*
 * Links one task guide item to a group key, stored in "TaskGuideGroupReference". Guide and Parent
 * are not mapped to columns. RegisterExternals sets them, and RegisterForeignKeys then copies
 * their Ids into TaskGuide_Id and TaskGuideItem_Id. That order is required, and the copied Ids are
 * only meaningful once the guide and the item have theirs.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using PrivaVia.Database.Generic;
    using CuttingEdge.Conditions;

    [Relation("TaskGuideGroupReference")]
    public class GroupReference
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long TaskGuide_Id { get; protected set; }

        public long TaskGuideItem_Id { get; protected set; }

        public string Group { get; protected set; }

        [Mapping(Field.Ignored)]
        public IHaveTaskGuideId Guide { get; protected set; }

        [Mapping(Field.Ignored)]
        public TaskGuideItem Parent { get; protected set; }

        public GroupReference()
        {
        }

        public GroupReference(string group)
        {
            Condition.Requires(group, nameof(group)).IsNotNullOrEmpty();
            this.Group = group;
        }

        public void RegisterExternals(TaskGuide guide, TaskGuideItem parent)
        {
            this.Guide = guide;
            this.Parent = parent;
        }

        /// <summary>
        /// Throws NullReferenceException if RegisterExternals has not been called first.
        /// </summary>
        public void RegisterForeignKeys()
        {
            this.TaskGuide_Id = this.Guide.Id;
            this.TaskGuideItem_Id = this.Parent.Id;
        }
    }
}
