/*
 * The same parameterless transform pattern as the definition variant, but yielding a single
 * LayoutElement.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;

public interface IHaveLayoutElementTransformation
{
    LayoutElement TransformLayout();
}
