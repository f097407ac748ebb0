/*
 * Two prefix constants, each ending in ###, tag task guide icon names as Standard or Resource.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public static class TaskGuideIconsCommon
    {
        public const string StandardIconPrefix = "Standard###";
        public const string ResourceIconPrefix = "Resource###";
    }
}
