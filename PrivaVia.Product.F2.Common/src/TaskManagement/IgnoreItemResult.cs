/*
 * Result of an ignore-item request, telling whether the item was ignored.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class IgnoreItemResult
    {
        public bool Ignored { get; set; }
    }
}
