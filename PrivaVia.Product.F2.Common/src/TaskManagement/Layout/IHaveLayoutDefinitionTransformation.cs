/*
 * Implemented by types that can build a whole LayoutDefinition from their own instance, with no
 * arguments.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;

public interface IHaveLayoutDefinitionTransformation
{
    LayoutDefinition TransformLayout();
}
