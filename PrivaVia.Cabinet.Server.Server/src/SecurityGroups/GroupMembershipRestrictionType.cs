/*
 * Internal security group membership restriction modes with explicit values 0 to 2.
 */
namespace PrivaVia.Cabinet.Server.Server.SecurityGroups
{
    internal enum GroupMembershipRestrictionType
    {
        AllGroups = 0,
        RequireGroupMembership = 1,
        RequireGroupMembershipIfNotAdministrator = 2,
    }
}
