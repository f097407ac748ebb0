/*
 * A Task that holds a comma-separated list of content group keys, stored in
 * "TaskGuideGroupTaskItem" and joined to the base task row through TaskGuideTaskItem_Id. It
 * exposes the keys as a list and copies them into its DTO.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using System.Collections.Generic;
    using System.Linq;
    using PrivaVia.Database.Generic;
    using PrivaVia.Product.F2.Common.TaskManagement;

    [Relation("TaskGuideGroupTaskItem", BaseTypeRelationColumn = "TaskGuideTaskItem_Id")]
    public class GroupTask : Task
    {
        /// <summary>
        /// The raw stored form of ContentGroups. It is null when no keys are set.
        /// </summary>
        public string? ContentGroupKeys { get; protected set; }

        [Mapping(Field.Ignored)]
        public List<string>? ContentGroups
        {
            get
            {
                // Null or whitespace gives null, not an empty list. The split does not trim: "a,b"
                // gives ["a","b"], but "a, b" gives ["a"," b"].
                return string.IsNullOrWhiteSpace(this.ContentGroupKeys) ? null : this.ContentGroupKeys.Split(',').ToList();
            }

            set
            {
                var val = PrivaVia.StringUtility.Utility.Join(",", value);
                // A whitespace-only join result is stored as null, which keeps the getter's null
                // case consistent.
                this.ContentGroupKeys = string.IsNullOrWhiteSpace(val) ? null : val;
            }
        }

        public GroupTask()
        {
        }

        public GroupTask(TaskConstructorArgs args) : base(args)
        {
        }

        public override TaskDTO CreateDTO()
        {
            // PopulateDTO casts to GroupTaskDTO, so it expects the object this method creates.
            return
                new GroupTaskDTO()
                {
                    TaskTypeName = "Group"
                };
        }

        public override void PopulateDTO(TaskGuideItemDTO? item, PopulateTaskGuideItemDTOArgs args)
        {
            base.PopulateDTO(item, args);
            // Throws InvalidCastException if item is a different DTO type.
            var dto = (GroupTaskDTO)item!;
            // With no keys stored, ContentGroups is null and an empty array is used.
            dto.ContentGroups = this.ContentGroups?.ToArray() ?? new string[0];
        }
    }
}
