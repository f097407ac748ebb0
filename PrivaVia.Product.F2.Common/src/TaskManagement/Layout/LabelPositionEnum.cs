/*
 * Two label positions, Top and Left; Top has value zero, so it is the default.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;

public enum LabelPositionEnum
{
    Top,
    Left
}
