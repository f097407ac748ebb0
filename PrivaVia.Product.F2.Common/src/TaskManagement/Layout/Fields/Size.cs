/*
 * Three field size options; Standard is first, so it is the default value zero.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields;

public enum Size
{
    Standard,
    Half,
    Double
}
