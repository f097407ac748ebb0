/*
 * Argument naming one security group, by doc id, to delete or deactivate.
 */
namespace PrivaVia.Product.F2.Common.SecurityGroups.Interfaces
{
    public interface IDeleteOrDeactivateSecurityGroupArgs
    {
        int SecurityGroupDocId { get; }
    }
}
