/*
 * Orientation choices: Vertical, Horizontal or Both; an unset value defaults to Vertical.
 */
namespace PrivaVia.F2.SelfService.Common.DataTypes
{
    public enum OrientationType
    {
        Vertical,
        Horizontal,
        Both
    }
}
