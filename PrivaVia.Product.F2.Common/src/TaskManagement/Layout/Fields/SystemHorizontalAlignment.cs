/*
 * Four horizontal alignments; Left has value zero, so it is the default when unset.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields;

public enum SystemHorizontalAlignment
{
    Left,
    Center,
    Right,
    Stretch
}
