/*
 * Lists the setup's group items. GetAllGroupDefinitions flattens plain groups together with those
 * nested in exclusive groups, and Union drops duplicates; GroupItems must be set.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class SetupDTO
    {
        public GroupItemDTO[] GroupItems { get; set; }

        public IEnumerable<GroupDTO> GetAllGroupDefinitions() => GroupItems.OfType<GroupDTO>().Union(GroupItems.OfType<ExclusiveGroupDTO>().SelectMany(ex => ex.Groups));

    }
}
