/*
 * Group item that also records whether the group is active.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GroupDTO : GroupItemDTO
    {
        public bool Active { get; set; }
    }
}
