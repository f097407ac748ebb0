/*
 * Navigation choices; an unset value defaults to OnlyToPreviousPages, the first member.
 */
namespace PrivaVia.F2.SelfService.Common.DataTypes
{
    public enum NavigationsAllowedType
    {
        OnlyToPreviousPages,
        AnyPreviouslyVisited
    }
}
