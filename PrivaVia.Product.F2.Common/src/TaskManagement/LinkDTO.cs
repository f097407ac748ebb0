/*
 * A link given as a display title and a URL.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class LinkDTO
    {
        public string Title { get; set; }
        public string Url { get; set; }
    }
}
