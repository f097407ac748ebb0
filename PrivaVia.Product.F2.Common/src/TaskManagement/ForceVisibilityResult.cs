/*
 * Carries one ForceVisibility value back as a result object.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ForceVisibilityResult
    {
        public ForceVisibility ForceVisibility { get; set; }
    }
}
