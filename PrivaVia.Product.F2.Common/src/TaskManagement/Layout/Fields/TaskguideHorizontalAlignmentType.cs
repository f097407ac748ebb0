/*
 * Horizontal alignment choices, where NoSelected, value zero, is the default and marks no chosen
 * alignment.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields;

public enum TaskguideHorizontalAlignmentType
{
    NoSelected,
    Left,
    Center,
    Right
}
