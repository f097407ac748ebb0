
/*
 * Byte-backed visibility override with Default at zero, so an unset field or
 * default(ForceVisibility) means Default.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum ForceVisibility : byte
    {
        Default = 0,
        Hide = 1,
        Show = 2,
    }
}
