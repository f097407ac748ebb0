/*
 * Transfer object pairing a key and a title with a task guide list.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetTaskGuideDataDTO
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public TaskGuideListDTO TaskGuides { get; set; }
    }
}
