/*
 * Chooses which parties a lookup returns, numbered 0 to 6; All is 0, so it is the default.
 */
namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Selection used when getting parties.
    /// </summary>
    public enum GetAllPartiesSelectionType
    {
        All = 0,
        InternalToCurrentAuthority = 1,
        ExternalToCurrentAuthority = 2,
        UsersInCurrentAuthority = 3,
        TasksAndDistributionLists = 4,
        OnlyTasks = 5,
        RoleTemplates = 6,
    }
}
