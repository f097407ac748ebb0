/*
 * Builds a keyed set of groups, one Group per declaration, taking each one's active flag from the
 * saved GroupInstance with the same key, or from DefaultActive when none is saved.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{

    public class ExclusiveGroup : GroupItem
    {
        public string Key { get; protected set; }
        public List<Group> Groups { get; protected set; }

        public ExclusiveGroup(long id, string key, string title, IEnumerable<GroupDeclaration> groups, IReadOnlyDictionary<string, GroupInstance> values) : base(id, title)
        {
            Key = key;
            Groups = new List<Group>(groups.Select(
                gd => new Group(gd, values.TryGetValue(gd.Key, out GroupInstance gi) ? gi.Active : gd.DefaultActive))
            );
        }
    }
}
