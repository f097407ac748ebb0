/*
 * A group item that holds an array of groups.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class ExclusiveGroupDTO : GroupItemDTO
{
    public GroupDTO[] Groups { get; set; }
}
