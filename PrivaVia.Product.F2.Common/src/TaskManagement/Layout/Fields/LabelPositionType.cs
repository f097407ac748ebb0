/*
 * Lists the two sides, left and right, where a field's label can sit.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields;

public enum LabelPositionType
{
    Left,
    Right
}
