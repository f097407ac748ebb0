/*
 * Result carrying the task guide navigation as a single string.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetTaskGuideNavigationResult
    {
        public string NavigationString { get; set; }
    }
}
