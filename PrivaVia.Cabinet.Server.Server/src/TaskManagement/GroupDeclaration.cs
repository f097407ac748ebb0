/*
 * A persisted row in "TaskGuideGroup" that declares a group for one task guide. It holds the
 * group's key, its title, whether it starts active, and an optional exclusive key and title.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using PrivaVia.Database.Generic;

    [Relation("TaskGuideGroup")]
    public class GroupDeclaration
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long TaskGuide_Id { get; set; }

        public string Key { get; set; }

        public string Title { get; set; }

        public bool DefaultActive { get; set; }

        public string? ExclusiveTitle { get; set; }

        public string? ExclusiveKey { get; set; }
    }
}
