/*
 * Task transfer object that adds an array of content group strings.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GroupTaskDTO : TaskDTO
    {
        public string[] ContentGroups { get; set; }
    }
}
