/*
 * HTTP methods, Get or Post; an unset value defaults to Get.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public enum HttpMethodType
    {
        Get,
        Post
    }
}
