/*
 * Identifies one user and one security group, by both name and id, for removal.
 */
namespace PrivaVia.Product.F2.Common.SecurityGroups.Interfaces
{
    public interface IRemoveUserFromSecurityGroupArgs
    {
        string SecurityGroupName { get; }

        int SecurityGroupId { get;}

        int UserId { get; }
    }
}
