/*
 * Maps a titled URL attached to a task guide item onto the TaskGuideLink table.
 * CalculateTreeValues must set the unmapped Guide and Parent before RegisterForeignKeys copies
 * their Ids into the mapped key columns; otherwise that copy dereferences null.
 */
using PrivaVia.Database.Generic;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideLink")]
    public class Link
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long TaskGuide_Id { get; protected set; }

        public long TaskGuideItem_Id { get; protected set; }

        public string Title { get; protected set; }

        public string Url { get; protected set; }

        [Mapping(Field.Ignored)]
        public IHaveTaskGuideId Guide {get; protected set; }

        [Mapping(Field.Ignored)]
        public TaskGuideItem Parent {get; protected set; }

        public Link() {}

        public Link(string title, string url)
        {
            // Both values must be non-null and non-empty, or the Conditions checks throw an
            // argument exception.
            Condition.Requires(title, "title").IsNotNullOrEmpty();
            Condition.Requires(url, "url").IsNotNullOrEmpty();

            Title = title;
            Url = url;
        }

        public void CalculateTreeValues(TaskGuide guide, TaskGuideItem parent)
        {
            Condition.Requires(guide, "guide").IsNotNull();
            Condition.Requires(parent, "parent").IsNotNull();

            Guide = guide;
            Parent = parent;
        }

        public void RegisterForeignKeys()
        {
            TaskGuide_Id = Guide.Id;
            TaskGuideItem_Id = Parent.Id;
        }
    }
}
